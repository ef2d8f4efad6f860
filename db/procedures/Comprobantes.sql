DELIMITER ;;

CREATE PROCEDURE Comprobantes_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Comprobantes WHERE Id = P_Id;
END;;

-- Filters: ids, folio 0, series '0' or empty, dates below year 1000 and keys NIN/TOD mean "any"; P_Pagina 0 returns all rows.
CREATE PROCEDURE Comprobantes_Obtener(IN P_CveTipo VARCHAR(3), IN P_IdMovimiento INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED, IN P_Serie VARCHAR(10), IN P_Folio INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_CveOrigen VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Comprobantes
	WHERE (IFNULL(P_CveTipo, 'NIN') IN ('NIN', 'TOD') OR CveTipo = P_CveTipo) AND (IFNULL(P_CveOrigen, 'NIN') IN ('NIN', 'TOD') OR CveOrigen = P_CveOrigen)
		AND (IFNULL(P_CveStatus, 'NIN') IN ('NIN', 'TOD') OR CveStatus = P_CveStatus)
		AND (P_IdMovimiento = 0 OR IdMovimiento = P_IdMovimiento) AND (P_IdVenta = 0 OR IdVenta = P_IdVenta)
		AND (P_IdRazonSocial = 0 OR IdRazonSocial = P_IdRazonSocial) AND (P_IdDireccion = 0 OR IdDireccion = P_IdDireccion)
		AND (IFNULL(P_Serie, '') IN ('', '0') OR Serie = P_Serie) AND (P_Folio = 0 OR Folio = P_Folio)
		AND (P_FechaInicial IS NULL OR P_FechaInicial < '1000-01-01' OR Fecha >= P_FechaInicial)
		AND (P_FechaFinal IS NULL OR P_FechaFinal < '1000-01-01' OR Fecha <= P_FechaFinal)
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id: Folio 0 takes the next folio of the series, status NIN (built in code)
-- becomes GEN. Otherwise updates that row (Folio 0 and NIN keep the stored ones); 0 back when it does not exist.
CREATE PROCEDURE Comprobantes_GuardarComprobante(INOUT P_Id INT UNSIGNED, IN P_CveTipo VARCHAR(3), IN P_CveOrigen VARCHAR(3), IN P_IdMovimiento INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED, IN P_Serie VARCHAR(10), IN P_Folio INT UNSIGNED, IN P_Fecha DATETIME, IN P_PctImpuesto DECIMAL(7,4), IN P_PctInteres DECIMAL(7,4), IN P_Subtotal DECIMAL(18,2), IN P_PrimerPago DECIMAL(18,2), IN P_Intereses DECIMAL(18,2), IN P_Impuesto DECIMAL(18,2), IN P_Importe DECIMAL(18,2), IN P_Observaciones VARCHAR(500), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_status VARCHAR(3) DEFAULT IF(IFNULL(P_CveStatus, 'NIN') IN ('NIN', 'TOD'), NULL, P_CveStatus);
	DECLARE v_folio INT UNSIGNED DEFAULT IF(P_Folio = 0, NULL, P_Folio);
	IF P_Id = 0 THEN
		SET v_folio = IFNULL(v_folio, (SELECT IFNULL(MAX(Folio), 0) + 1 FROM Comprobantes WHERE Serie = P_Serie));
		INSERT INTO Comprobantes (CveTipo, CveOrigen, CveStatus, IdMovimiento, IdVenta, IdRazonSocial, IdDireccion, Serie, Folio, Fecha, PorcentajeImpuesto,
			PorcentajeInteres, Subtotal, PrimerPago, Intereses, Impuesto, Importe, Observaciones, ModificadoPor)
		VALUES (P_CveTipo, P_CveOrigen, IFNULL(v_status, 'GEN'), P_IdMovimiento, P_IdVenta, P_IdRazonSocial, P_IdDireccion, P_Serie, v_folio, P_Fecha, P_PctImpuesto,
			P_PctInteres, P_Subtotal, P_PrimerPago, P_Intereses, P_Impuesto, P_Importe, P_Observaciones, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_Id) THEN
		UPDATE Comprobantes SET CveTipo = P_CveTipo, CveOrigen = P_CveOrigen, CveStatus = IFNULL(v_status, CveStatus), IdMovimiento = P_IdMovimiento,
			IdVenta = P_IdVenta, IdRazonSocial = P_IdRazonSocial, IdDireccion = P_IdDireccion, Serie = P_Serie, Folio = IFNULL(v_folio, Folio), Fecha = P_Fecha,
			PorcentajeImpuesto = P_PctImpuesto, PorcentajeInteres = P_PctInteres, Subtotal = P_Subtotal, PrimerPago = P_PrimerPago, Intereses = P_Intereses,
			Impuesto = P_Impuesto, Importe = P_Importe, Observaciones = P_Observaciones, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Records that comprobante P_IdSustituto (0: one still to be made) replaces P_IdSustituido.
CREATE PROCEDURE Comprobantes_AsociarPorSustitucion(IN P_IdSustituto INT UNSIGNED, IN P_IdSustituido INT UNSIGNED, IN P_IdUsuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IdSustituido) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante sustituido no existe.';
	END IF;
	INSERT INTO ComprobantesSustituciones (IdSustituto, IdSustituido, Fecha, ModificadoPor) VALUES (P_IdSustituto, P_IdSustituido, NOW(), P_IdUsuario);
END;;

-- 1 when the sale has an invoice (Factura) that is not cancelled, else 0.
CREATE PROCEDURE Comprobantes_VentaFacturada(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT EXISTS (SELECT 1 FROM Comprobantes WHERE IdVenta = P_IdVenta AND CveTipo = 'FAC' AND CveStatus <> 'CAN');
END;;

DELIMITER ;

DELIMITER ;;

-- One comprobante by type, series and folio.
CREATE PROCEDURE Comprobantes_ObtenerPorFolio(IN P_CveTipo VARCHAR(3), IN P_Serie VARCHAR(10), IN P_Folio INT UNSIGNED)
BEGIN
	SELECT * FROM Comprobantes WHERE CveTipo = P_CveTipo AND Serie = P_Serie AND Folio = P_Folio ORDER BY Id LIMIT 1;
END;;

-- A sale's comprobantes of one type.
CREATE PROCEDURE Comprobantes_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED, IN P_CveTipo VARCHAR(3))
BEGIN
	SELECT * FROM Comprobantes WHERE IdVenta = P_IdVenta AND CveTipo = P_CveTipo ORDER BY Id;
END;;

DELIMITER ;
