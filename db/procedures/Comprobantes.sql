DELIMITER ;;

-- Reads return the comprobante with its receiver's RFC and name, emission data and stamp files (ComprobantesVista).
CREATE PROCEDURE Comprobantes_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM ComprobantesVista WHERE Id = P_Id;
END;;

-- Filters: ids, folio 0, series '0' or empty, dates below year 1000 and keys NIN/TOD mean "any"; P_Pagina 0 returns all rows.
CREATE PROCEDURE Comprobantes_Obtener(IN P_CveTipo VARCHAR(3), IN P_IdMovimiento INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED, IN P_Serie VARCHAR(10), IN P_Folio INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_CveOrigen VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM ComprobantesVista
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
	SELECT * FROM ComprobantesVista WHERE CveTipo = P_CveTipo AND Serie = P_Serie AND Folio = P_Folio ORDER BY Id LIMIT 1;
END;;

-- A sale's comprobantes of one type.
CREATE PROCEDURE Comprobantes_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED, IN P_CveTipo VARCHAR(3))
BEGIN
	SELECT * FROM ComprobantesVista WHERE IdVenta = P_IdVenta AND CveTipo = P_CveTipo ORDER BY Id;
END;;

DELIMITER ;
DELIMITER ;;

-- A client's comprobantes of one type (NIN/TOD: any): those of the client's sales, and those without a sale made out
-- to a razón social of the client.
CREATE PROCEDURE Comprobantes_ObtenerPorCliente(IN P_IdCliente INT UNSIGNED, IN P_CveTipo VARCHAR(3))
BEGIN
	SELECT c.* FROM ComprobantesVista c LEFT JOIN Ventas v ON v.Id = c.IdVenta
	WHERE (v.IdCliente = P_IdCliente OR (c.IdVenta = 0 AND c.IdRazonSocial IN (SELECT IdRazonSocial FROM ClientesRazonesSociales WHERE IdCliente = P_IdCliente)))
		AND (IFNULL(P_CveTipo, 'NIN') IN ('NIN', 'TOD') OR c.CveTipo = P_CveTipo)
	ORDER BY c.Fecha, c.Id;
END;;

-- A sale's comprobantes of one type and origin (NIN/TOD: any origin).
CREATE PROCEDURE Comprobantes_ObtenerPorOrigen(IN P_IdVenta INT UNSIGNED, IN P_CveTipo VARCHAR(3), IN P_CveOrigen VARCHAR(3))
BEGIN
	SELECT * FROM ComprobantesVista WHERE IdVenta = P_IdVenta AND CveTipo = P_CveTipo AND (IFNULL(P_CveOrigen, 'NIN') IN ('NIN', 'TOD') OR CveOrigen = P_CveOrigen)
	ORDER BY Id;
END;;

CREATE PROCEDURE Comprobantes_ObtenerIdClientePorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT IdCliente FROM Ventas WHERE Id = P_IdVenta;
END;;

CREATE PROCEDURE Comprobantes_ObtenerTimbre(IN P_Id INT UNSIGNED)
BEGIN
	SELECT IdComprobante, UUID, Fecha, CveStatus FROM Timbres WHERE IdComprobante = P_Id;
END;;

-- The stamp of the (newest) stamped comprobante that comprobante P_Id replaces.
CREATE PROCEDURE Comprobantes_ObtenerSustituido(IN P_Id INT UNSIGNED)
BEGIN
	SELECT t.IdComprobante, t.UUID, t.Fecha, t.CveStatus FROM ComprobantesSustituciones s JOIN Timbres t ON t.IdComprobante = s.IdSustituido
	WHERE s.IdSustituto = P_Id ORDER BY s.Fecha DESC LIMIT 1;
END;;

CREATE PROCEDURE Comprobantes_VentaCancelada(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT EXISTS (SELECT 1 FROM Ventas WHERE Id = P_IdVenta AND CveStatus = 'CAN');
END;;

-- 1 while the sale is a layaway (APA) still running: not cancelled and not paid off (its payments collected at the
-- till, not cancelled, are less than its Importe).
CREATE PROCEDURE Comprobantes_VentaEsApartado(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT EXISTS (SELECT 1 FROM Ventas v WHERE v.Id = P_IdVenta AND v.CveTipo = 'APA' AND v.CveStatus <> 'CAN'
		AND v.Importe > IFNULL((SELECT SUM(p.Importe) FROM Pagos p WHERE p.IdVenta = v.Id AND p.IdMovimiento <> 0 AND p.CveStatus <> 'CAN'), 0));
END;;

-- 1 when the sale is on credit: its policy has a term, or one of its live payments uses a credit method (Ultracrédito).
CREATE PROCEDURE Comprobantes_VentaCredito(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT EXISTS (SELECT 1 FROM Ventas v JOIN PoliticasCredito pc ON pc.Id = v.IdPolitica WHERE v.Id = P_IdVenta AND pc.IdPlazo <> 0)
		OR EXISTS (SELECT 1 FROM Pagos p JOIN MetodosPago m ON m.Id = p.IdMetodoPago WHERE p.IdVenta = P_IdVenta AND p.CveStatus <> 'CAN' AND m.CveCredito = 'S');
END;;

-- Invoices a sale. While it has no live (not cancelled) Factura, one Factura of origin Venta (GEN) is made for the
-- sale's razón social and address, in the invoice series of the movement's caja with the next folio of that series:
-- the sale's Subtotal, Impuesto, PorcentajeImpuesto and Importe; PrimerPago its first live payment; Intereses what its
-- live payments add above the Importe. Its lines are the sale's live lines less their cancelled units; the sale's
-- payments not tied to a comprobante yet are tied to it, and the sale is marked invoiced (CveFacturada S). A sale with a
-- live Factura is left as it is. Refused when the sale does not exist or the caja has no invoice series.
CREATE PROCEDURE Comprobantes_GenerarFactura(IN P_IdVenta INT UNSIGNED, IN P_IdMovimientoCaja INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_serie VARCHAR(10) DEFAULT (SELECT c.Serie FROM MovimientosCaja m JOIN Cajas c ON c.Id = m.IdCaja WHERE m.Id = P_IdMovimientoCaja);
	DECLARE v_id INT UNSIGNED;
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE IdVenta = P_IdVenta AND CveTipo = 'FAC' AND CveStatus <> 'CAN') THEN
		IF IFNULL(v_serie, '') = '' OR NOT EXISTS (SELECT 1 FROM Ventas WHERE Id = P_IdVenta) THEN
			SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La venta no existe o la caja no tiene serie de factura.';
		END IF;
		INSERT INTO Comprobantes (CveTipo, CveOrigen, CveStatus, IdMovimiento, IdVenta, IdRazonSocial, IdDireccion, Serie, Folio, Fecha,
			PorcentajeImpuesto, Subtotal, PrimerPago, Intereses, Impuesto, Importe, ModificadoPor)
		SELECT 'FAC', 'VEN', 'GEN', P_IdMovimientoCaja, v.Id, v.IdRazonSocial, v.IdDireccion, v_serie,
			(SELECT IFNULL(MAX(Folio), 0) + 1 FROM Comprobantes WHERE Serie = v_serie), NOW(), v.PorcentajeImpuesto, v.Subtotal,
			IFNULL((SELECT Importe FROM Pagos WHERE IdVenta = v.Id AND CveStatus <> 'CAN' ORDER BY FechaProgramada, Id LIMIT 1), 0),
			GREATEST(IFNULL((SELECT SUM(Importe) FROM Pagos WHERE IdVenta = v.Id AND CveStatus <> 'CAN'), 0) - v.Importe, 0), v.Impuesto, v.Importe, P_Usuario
		FROM Ventas v WHERE v.Id = P_IdVenta;
		SET v_id = LAST_INSERT_ID();
		INSERT INTO ComprobantesDeta (IdComprobante, IdArticulo, Cantidad, IVA, ImporteTotal, CveOrigenPrecio, CveTipo, ModificadoPor)
		SELECT v_id, IdArticulo, Cantidad - Cancelados, ROUND(Impuesto * (Cantidad - Cancelados) / Cantidad, 2),
			ROUND(Importe * (Cantidad - Cancelados) / Cantidad, 2), CveOrigenPrecio, CveTipo, P_Usuario
		FROM VentasDetalle WHERE IdVenta = P_IdVenta AND CveStatus <> 'CAN' AND Cantidad > Cancelados ORDER BY Id;
		UPDATE Pagos SET IdComprobante = v_id WHERE IdVenta = P_IdVenta AND IdComprobante = 0 AND CveStatus <> 'CAN';
		UPDATE Ventas SET CveFacturada = 'S', ModificadoPor = P_Usuario WHERE Id = P_IdVenta;
	END IF;
END;;

-- Stores the stamp of a comprobante that is not cancelled and marks it issued (EMI); no row when it cannot.
CREATE PROCEDURE Comprobantes_Emitir(IN P_Id INT UNSIGNED, IN P_Fecha DATETIME, IN P_UUID VARCHAR(36), IN P_XML VARCHAR(500), IN P_PDF VARCHAR(500), IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO Timbres (IdComprobante, UUID, Fecha, XML, PDF, ModificadoPor)
	SELECT Id, P_UUID, P_Fecha, P_XML, P_PDF, P_Usuario FROM Comprobantes WHERE Id = P_Id AND CveStatus <> 'CAN'
	ON DUPLICATE KEY UPDATE UUID = P_UUID, Fecha = P_Fecha, XML = P_XML, PDF = P_PDF, CveStatus = 'ACT', ModificadoPor = P_Usuario;
	UPDATE Comprobantes SET CveStatus = 'EMI', ModificadoPor = P_Usuario WHERE Id = P_Id AND CveStatus <> 'CAN';
END;;

-- Stores (or replaces) what the comprobante was issued with.
CREATE PROCEDURE Comprobantes_EmisionInfo(IN P_IDC INT UNSIGNED, IN P_Email VARCHAR(500), IN P_CuentaPago VARCHAR(50), IN P_FormaPago VARCHAR(100), IN P_FormaPagoEnum INT, IN P_MetodoPago VARCHAR(10), IN P_MetodoPagoNombre VARCHAR(100), IN P_CondicionPago VARCHAR(200), IN P_NumeroParcialidades INT UNSIGNED, IN P_UsoCFDI INT, IN P_NombreUsoCFDI VARCHAR(100), IN P_IDCaja INT)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IDC) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante no existe.';
	END IF;
	REPLACE INTO ComprobantesEmision (IdComprobante, Emails, CuentaPago, FormaPago, FormaPagoEnum, MetodoPago, MetodoPagoNombre, CondicionesPago,
		NumeroParcialidades, UsoCFDI, NombreUsoCFDI, IdCaja)
	VALUES (P_IDC, P_Email, P_CuentaPago, P_FormaPago, IFNULL(P_FormaPagoEnum, 0), P_MetodoPago, P_MetodoPagoNombre, P_CondicionPago,
		IFNULL(P_NumeroParcialidades, 0), IFNULL(P_UsoCFDI, 0), P_NombreUsoCFDI, IFNULL(P_IDCaja, 0));
END;;

-- Changes the date whatever the status; fails when the comprobante does not exist.
CREATE PROCEDURE Comprobantes_CambiarFecha(IN P_Id INT UNSIGNED, IN P_Fecha DATETIME, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_Id) OR P_Fecha IS NULL THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante no existe.';
	END IF;
	UPDATE Comprobantes SET Fecha = P_Fecha, ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

-- Fails when the comprobante does not exist or is already cancelled.
CREATE PROCEDURE Comprobantes_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_Id AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante no existe o ya está cancelado.';
	END IF;
	UPDATE Comprobantes SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

-- Marks the comprobante's stamp cancelled (its SAT cancellation is done); fails when it has no live stamp.
CREATE PROCEDURE Comprobantes_CancelarTimbre(IN P_IdComprobante INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Timbres WHERE IdComprobante = P_IdComprobante AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante no tiene un timbre vigente.';
	END IF;
	UPDATE Timbres SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE IdComprobante = P_IdComprobante;
END;;

DELIMITER ;
