DELIMITER ;;

-- The credit a sale was financed with (the newest one).
CREATE PROCEDURE CreditoRealClientes_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT * FROM CreditoRealClientes WHERE IdVenta = P_IdVenta ORDER BY Id DESC LIMIT 1;
END;;

DELIMITER ;

DELIMITER ;;

-- Stores how CrediErp took the invoice of the sale's credits (1: reported).
CREATE PROCEDURE CreditoRealClientes_GuardarEstatusWebservice(IN P_IdVenta INT UNSIGNED, IN P_Estatus INT)
BEGIN
	UPDATE CreditoRealClientes SET EstatusWebservice = P_Estatus WHERE IdVenta = P_IdVenta;
END;;

DELIMITER ;
DELIMITER ;;

CREATE PROCEDURE CreditoRealClientes_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM CreditoRealClientes WHERE Id = P_Id;
END;;

-- The newest credit of a credit request (Solicitud).
CREATE PROCEDURE CreditoRealClientes_ObtenerPorSolicitud(IN P_Solicitud VARCHAR(40))
BEGIN
	SELECT * FROM CreditoRealClientes WHERE Solicitud = P_Solicitud ORDER BY Id DESC LIMIT 1;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE CreditoRealClientes_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdCliente INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdComprobante INT UNSIGNED, IN P_Nombre VARCHAR(150), IN P_Solicitud VARCHAR(40), IN P_CveTipo VARCHAR(3), IN P_CveCobrarComision VARCHAR(3), IN P_CveCobrarRecargo VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO CreditoRealClientes (IdCliente, IdVenta, IdComprobante, Nombre, Solicitud, CveTipo, CveCobrarComision, CveCobrarRecargo, CveStatus, ModificadoPor)
		VALUES (P_IdCliente, P_IdVenta, P_IdComprobante, P_Nombre, P_Solicitud, P_CveTipo, P_CveCobrarComision, P_CveCobrarRecargo, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM CreditoRealClientes WHERE Id = P_Id) THEN
		UPDATE CreditoRealClientes SET IdCliente = P_IdCliente, IdVenta = P_IdVenta, IdComprobante = P_IdComprobante, Nombre = P_Nombre, Solicitud = P_Solicitud,
			CveTipo = P_CveTipo, CveCobrarComision = P_CveCobrarComision, CveCobrarRecargo = P_CveCobrarRecargo, CveStatus = P_CveStatus, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

DELIMITER ;
