DELIMITER ;;

CREATE PROCEDURE Contrarecibos_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Contrarecibos WHERE Id = P_Id;
END;;

-- Counter-receipts of a type dated from/to (days; a date below year 1000 leaves that end open) with a status (ACT:
-- every one not cancelled); P_Pagina 0 returns all rows.
CREATE PROCEDURE Contrarecibos_Obtener(IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_CveTipo VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Contrarecibos
	WHERE CveTipo = P_CveTipo AND (CveStatus = P_CveStatus OR (P_CveStatus = 'ACT' AND CveStatus <> 'CAN'))
		AND (IFNULL(P_FechaInicial, 0) < '1000-01-01' OR DATE(Fecha) >= DATE(P_FechaInicial))
		AND (IFNULL(P_FechaFinal, 0) < '1000-01-01' OR DATE(Fecha) <= DATE(P_FechaFinal))
	ORDER BY Fecha, Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts a new counter-receipt (NUE; a date below year 1000 dates it now) and returns its id; otherwise
-- updates that row unless it is cancelled (0 back when absent or cancelled).
CREATE PROCEDURE Contrarecibos_Guardar(INOUT P_Id INT UNSIGNED, IN P_Fecha DATETIME, IN P_FechaPago DATETIME, IN P_Importe DECIMAL(18,2), IN P_CveTipo VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_fecha DATETIME DEFAULT IF(IFNULL(P_Fecha, 0) < '1000-01-01', NOW(), P_Fecha);
	IF P_Id = 0 THEN
		INSERT INTO Contrarecibos (Fecha, FechaPago, Importe, CveTipo, CveStatus, ModificadoPor)
		VALUES (v_fecha, IF(IFNULL(P_FechaPago, 0) < '1000-01-01', NULL, P_FechaPago), P_Importe, P_CveTipo, 'NUE', P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Contrarecibos WHERE Id = P_Id AND CveStatus <> 'CAN') THEN
		UPDATE Contrarecibos SET Fecha = v_fecha, FechaPago = IF(IFNULL(P_FechaPago, 0) < '1000-01-01', NULL, P_FechaPago), Importe = P_Importe,
			CveTipo = P_CveTipo, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Adds a payment to a counter-receipt that is not cancelled; refused when a live counter-receipt holds it already.
CREATE PROCEDURE Contrarecibos_AplicarPago(IN P_IdContrarecibo INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_otro INT UNSIGNED DEFAULT (SELECT IFNULL(MAX(c.Id), 0) FROM ContrarecibosPagos cp JOIN Contrarecibos c ON c.Id = cp.IdContrarecibo
		WHERE cp.IdPago = P_IdPago AND c.CveStatus <> 'CAN');
	IF v_otro <> 0 OR NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago)
		OR NOT EXISTS (SELECT 1 FROM Contrarecibos WHERE Id = P_IdContrarecibo AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no existe o ya está en un contrarecibo, o el contrarecibo no existe o está cancelado.';
	END IF;
	INSERT INTO ContrarecibosPagos (IdContrarecibo, IdPago, ModificadoPor) VALUES (P_IdContrarecibo, P_IdPago, P_Usuario);
END;;

-- Cancels a counter-receipt (its payments are free for another one); refused when it does not exist.
CREATE PROCEDURE Contrarecibos_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Contrarecibos WHERE Id = P_Id) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El contrarecibo no existe.';
	END IF;
	UPDATE Contrarecibos SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

DELIMITER ;
