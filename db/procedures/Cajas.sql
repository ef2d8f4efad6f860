DELIMITER ;;

CREATE PROCEDURE Cajas_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Cajas WHERE Id = P_Id;
END;;

-- A branch's registers (0: every branch) with a series (empty: any) and status; P_Pagina 0 returns all rows.
CREATE PROCEDURE Cajas_Obtener(IN P_IdSucursal INT UNSIGNED, IN P_SerieFactura VARCHAR(10), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Cajas
	WHERE (P_IdSucursal = 0 OR IdSucursal = P_IdSucursal) AND (IFNULL(P_SerieFactura, '') = '' OR Serie = P_SerieFactura) AND CveStatus = P_CveStatus
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE Cajas_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdSucursal INT UNSIGNED, IN P_SerieFactura VARCHAR(10), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Cajas (IdSucursal, Serie, CveStatus, ModificadoPor) VALUES (P_IdSucursal, P_SerieFactura, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Cajas WHERE Id = P_Id) THEN
		UPDATE Cajas SET IdSucursal = P_IdSucursal, Serie = P_SerieFactura, CveStatus = P_CveStatus, ModificadoPor = P_Usuario WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

CREATE PROCEDURE Cajas_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE Cajas SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

-- The register's series for a comprobante type; a Factura without its own row takes the register's series.
CREATE PROCEDURE Cajas_ObtenerSerie(IN P_IdCaja INT UNSIGNED, IN P_CveTipo VARCHAR(3))
BEGIN
	SELECT IFNULL((SELECT Serie FROM CajasSeries WHERE IdCaja = P_IdCaja AND CveTipo = P_CveTipo),
		(SELECT Serie FROM Cajas WHERE Id = P_IdCaja AND P_CveTipo = 'FAC'));
END;;

DELIMITER ;
