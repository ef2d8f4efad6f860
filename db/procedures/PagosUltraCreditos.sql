DELIMITER ;;

CREATE PROCEDURE PagosUltraCreditos_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM PagosCreditosVista WHERE Id = P_Id;
END;;

-- An instalment by its credit request (Solicitud) and its reference.
CREATE PROCEDURE PagosUltraCreditos_ObtenerPorReferencia(IN P_Solicitud VARCHAR(40), IN P_Referencia VARCHAR(40))
BEGIN
	SELECT * FROM PagosCreditosVista WHERE ReferenciaCredito = P_Solicitud AND Referencia = P_Referencia ORDER BY Id DESC LIMIT 1;
END;;

-- The instalment that a collection payment is linked to.
CREATE PROCEDURE PagosUltraCreditos_ObtenerPorPagoCobranza(IN P_IdPago INT UNSIGNED)
BEGIN
	SELECT v.* FROM PagosUltraCreditosPagos l JOIN PagosCreditosVista v ON v.Id = l.IdPagoCredito WHERE l.IdPago = P_IdPago;
END;;

-- The instalments of a sale's credits with a status (TOD: all).
CREATE PROCEDURE PagosUltraCreditos_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED, IN P_CveStatus VARCHAR(3))
BEGIN
	SELECT * FROM PagosCreditosVista WHERE IdVenta = P_IdVenta AND (IFNULL(P_CveStatus, 'TOD') = 'TOD' OR CveStatus = P_CveStatus)
	ORDER BY FechaVencimiento, Id;
END;;

-- A credit's instalments (0: every credit) with a status (TOD: all), by the dates of their last linked payment and of
-- their due date, from and to (days; a date below year 1000 leaves that end open).
CREATE PROCEDURE PagosUltraCreditos_Obtener(IN P_IdCreditoCliente INT UNSIGNED, IN P_FechaPagoInicial DATETIME, IN P_FechaPagoFinal DATETIME, IN P_FechaVencimientoInicial DATETIME, IN P_FechaVencimientoFinal DATETIME, IN P_CveStatus VARCHAR(3))
BEGIN
	SELECT * FROM PagosCreditosVista
	WHERE (P_IdCreditoCliente = 0 OR IdCreditoCliente = P_IdCreditoCliente) AND (IFNULL(P_CveStatus, 'TOD') = 'TOD' OR CveStatus = P_CveStatus)
		AND (IFNULL(P_FechaPagoInicial, 0) < '1000-01-01' OR DATE(FechaPago) >= DATE(P_FechaPagoInicial))
		AND (IFNULL(P_FechaPagoFinal, 0) < '1000-01-01' OR DATE(FechaPago) <= DATE(P_FechaPagoFinal))
		AND (IFNULL(P_FechaVencimientoInicial, 0) < '1000-01-01' OR DATE(FechaVencimiento) >= DATE(P_FechaVencimientoInicial))
		AND (IFNULL(P_FechaVencimientoFinal, 0) < '1000-01-01' OR DATE(FechaVencimiento) <= DATE(P_FechaVencimientoFinal))
	ORDER BY FechaVencimiento, Id;
END;;

-- P_Id 0 inserts an instalment of the credit and returns its id (status TOD, the unset one, is stored PRO); otherwise
-- updates that row (TOD keeps its status). 0 back when the credit does not exist, or the row is absent or sent (ENV).
CREATE PROCEDURE PagosUltraCreditos_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdCreditoCliente INT UNSIGNED, IN P_Referencia VARCHAR(40), IN P_FechaVencimiento DATETIME, IN P_Parcialidad DECIMAL(18,2), IN P_CveTipo VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_status VARCHAR(3) DEFAULT IF(IFNULL(P_CveStatus, 'TOD') = 'TOD', NULL, P_CveStatus);
	IF NOT EXISTS (SELECT 1 FROM CreditoRealClientes WHERE Id = P_IdCreditoCliente) THEN
		SET P_Id = 0;
	ELSEIF P_Id = 0 THEN
		INSERT INTO PagosUltraCreditos (IdCreditoCliente, Referencia, FechaVencimiento, Parcialidad, CveTipo, CveStatus, ModificadoPor)
		VALUES (P_IdCreditoCliente, P_Referencia, P_FechaVencimiento, P_Parcialidad, P_CveTipo, IFNULL(v_status, 'PRO'), P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM PagosUltraCreditos WHERE Id = P_Id AND CveStatus <> 'ENV') THEN
		UPDATE PagosUltraCreditos SET IdCreditoCliente = P_IdCreditoCliente, Referencia = P_Referencia, FechaVencimiento = P_FechaVencimiento,
			Parcialidad = P_Parcialidad, CveTipo = P_CveTipo, CveStatus = IFNULL(v_status, CveStatus), ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Links a collection payment to an instalment that is neither sent nor cancelled (linking it again changes nothing);
-- refused when the payment is linked to another one. P_AjustarSaldo also sets the instalment's Parcialidad to what
-- its linked payments (not cancelled) add up to.
CREATE PROCEDURE PagosUltraCreditos_AsignarPago(IN P_IdPago INT UNSIGNED, IN P_IdPagoCredito INT UNSIGNED, IN P_AjustarSaldo BOOLEAN, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago) OR NOT EXISTS (SELECT 1 FROM PagosUltraCreditos WHERE Id = P_IdPagoCredito AND CveStatus NOT IN ('ENV', 'CAN')) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago o la parcialidad del crédito no existe, o la parcialidad está enviada o cancelada.';
	END IF;
	IF EXISTS (SELECT 1 FROM PagosUltraCreditosPagos WHERE IdPago = P_IdPago AND IdPagoCredito <> P_IdPagoCredito) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago ya está ligado a otra parcialidad de crédito.';
	END IF;
	INSERT INTO PagosUltraCreditosPagos (IdPago, IdPagoCredito, ModificadoPor) VALUES (P_IdPago, P_IdPagoCredito, P_Usuario)
	ON DUPLICATE KEY UPDATE ModificadoPor = P_Usuario;
	UPDATE PagosUltraCreditos SET ModificadoPor = P_Usuario, Parcialidad = (SELECT SUM(p.Importe) FROM PagosUltraCreditosPagos l JOIN Pagos p ON p.Id = l.IdPago
		WHERE l.IdPagoCredito = P_IdPagoCredito AND p.CveStatus <> 'CAN')
	WHERE Id = P_IdPagoCredito AND IFNULL(P_AjustarSaldo, 0);
END;;

-- Unlinks a collection payment from its instalment, which must be neither sent nor cancelled.
CREATE PROCEDURE PagosUltraCreditos_EliminarPago(IN P_IdPago INT UNSIGNED, IN P_IdPagoCredito INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM PagosUltraCreditosPagos l JOIN PagosUltraCreditos pc ON pc.Id = l.IdPagoCredito
		WHERE l.IdPago = P_IdPago AND l.IdPagoCredito = P_IdPagoCredito AND pc.CveStatus NOT IN ('ENV', 'CAN')) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no está ligado a la parcialidad, o ésta está enviada o cancelada.';
	END IF;
	DELETE FROM PagosUltraCreditosPagos WHERE IdPago = P_IdPago;
END;;

-- Cancels an instalment that is not sent, with a note.
CREATE PROCEDURE PagosUltraCreditos_Cancelar(IN P_IdPago INT UNSIGNED, IN P_Observaciones VARCHAR(500), IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM PagosUltraCreditos WHERE Id = P_IdPago AND CveStatus <> 'ENV') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La parcialidad del crédito no existe o ya está enviada.';
	END IF;
	UPDATE PagosUltraCreditos SET CveStatus = 'CAN', Observaciones = P_Observaciones, ModificadoPor = P_Usuario WHERE Id = P_IdPago;
END;;

-- The second-credit order of a credit request, when it approves an amount.
CREATE PROCEDURE PagosUltraCreditos_Obtenernuevocredito(IN P_solicitud VARCHAR(40))
BEGIN
	SELECT * FROM OrdenesNuevoCredito WHERE Solicitud = P_solicitud AND Importe > 0;
END;;

-- A client's newest second-credit order that approves an amount.
CREATE PROCEDURE PagosUltraCreditos_Obtenernuevocreditoporcliente(IN P_idcliente INT UNSIGNED)
BEGIN
	SELECT * FROM OrdenesNuevoCredito WHERE IdCliente = P_idcliente AND Importe > 0 ORDER BY Fecha DESC, Id DESC LIMIT 1;
END;;

DELIMITER ;
