DELIMITER ;;

CREATE PROCEDURE Cheques_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Cheques WHERE Id = P_Id;
END;;

CREATE PROCEDURE Cheques_ObtenerPorPago(IN P_IdPago INT UNSIGNED)
BEGIN
	SELECT * FROM Cheques WHERE IdPago = P_IdPago ORDER BY Id;
END;;

-- The cheques of a payment, by the payment's id.
CREATE PROCEDURE ChequesProveedor_ObtenerPorIdpago(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Cheques WHERE IdPago = P_Id ORDER BY Id;
END;;

-- The cheques of all payments of a sale.
CREATE PROCEDURE Cheques_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT c.* FROM Cheques c JOIN Pagos p ON p.Id = c.IdPago WHERE p.IdVenta = P_IdVenta ORDER BY c.Id;
END;;

-- Filters: payment and bank (0: any), date range (minimum date: open), status (COM: any); P_Pagina 0 returns all rows.
CREATE PROCEDURE Cheques_Obtener(IN P_IdPago INT UNSIGNED, IN P_IdBanco INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Cheques
	WHERE (P_IdPago = 0 OR IdPago = P_IdPago) AND (P_IdBanco = 0 OR IdBanco = P_IdBanco)
		AND (P_FechaInicial IS NULL OR P_FechaInicial < '1000-01-01' OR Fecha >= P_FechaInicial)
		AND (P_FechaFinal IS NULL OR P_FechaFinal < '1000-01-01' OR Fecha <= P_FechaFinal)
		AND (P_CveStatus = 'COM' OR CveStatus = P_CveStatus)
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE Cheques_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_IdBanco INT UNSIGNED, IN P_Fecha DATETIME, IN P_Folio VARCHAR(40), IN P_Spei VARCHAR(60), IN P_Cuenta VARCHAR(40), IN P_IdBancoDestino INT UNSIGNED, IN P_CuentaDestino VARCHAR(40), IN P_Sello TEXT, IN P_NumeroCertificado VARCHAR(40), IN P_CadenaCDA TEXT, IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Cheques (IdPago, IdBanco, Fecha, Folio, Spei, Cuenta, IdBancoDestino, CuentaDestino, Sello, NumeroCertificado, CadenaCDA, ModificadoPor)
		VALUES (P_IdPago, P_IdBanco, P_Fecha, P_Folio, P_Spei, P_Cuenta, P_IdBancoDestino, P_CuentaDestino, P_Sello, P_NumeroCertificado, P_CadenaCDA, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Cheques WHERE Id = P_Id) THEN
		UPDATE Cheques SET IdPago = P_IdPago, IdBanco = P_IdBanco, Fecha = P_Fecha, Folio = P_Folio, Spei = P_Spei, Cuenta = P_Cuenta,
			IdBancoDestino = P_IdBancoDestino, CuentaDestino = P_CuentaDestino, Sello = P_Sello, NumeroCertificado = P_NumeroCertificado,
			CadenaCDA = P_CadenaCDA, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Fails when the cheque does not exist.
CREATE PROCEDURE Cheques_Eliminar(IN P_Id INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Cheques WHERE Id = P_Id) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El cheque no existe.';
	END IF;
	DELETE FROM Cheques WHERE Id = P_Id;
END;;

DELIMITER ;
