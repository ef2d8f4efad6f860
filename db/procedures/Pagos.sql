DELIMITER ;;

CREATE PROCEDURE Pagos_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Pagos WHERE Id = P_Id;
END;;

-- Payments by status key: TOD every payment, ACT every one not cancelled, any other key that status; P_Pagina 0 returns all rows.
CREATE PROCEDURE Pagos_Obtener(IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Pagos
	WHERE P_CveStatus = 'TOD' OR (P_CveStatus = 'ACT' AND CveStatus <> 'CAN') OR CveStatus = P_CveStatus
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

CREATE PROCEDURE Pagos_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT * FROM Pagos WHERE IdVenta = P_IdVenta ORDER BY FechaProgramada, Id;
END;;

-- The payments not yet collected (no cash movement, not cancelled) of the sales that the transport order carries.
CREATE PROCEDURE Pagos_ObtenerPorCobrarParaOrdenTransporte(IN P_IdOrden INT UNSIGNED)
BEGIN
	SELECT p.* FROM Pagos p JOIN OrdenesTransporteVentas o ON o.IdVenta = p.IdVenta
	WHERE o.IdOrden = P_IdOrden AND p.IdMovimiento = 0 AND p.CveStatus <> 'CAN'
	ORDER BY p.IdVenta, p.FechaProgramada, p.Id;
END;;

-- The payment schedule of an authorized sale that has no live payment yet, from its policy (form of credit and term):
-- with no term (IdPlazo 0 or Duracion 0) one payment (CON) for the whole Importe on the sale date; otherwise the
-- Enganche (CON, on the sale date, when > 0) and Duracion equal instalments (PAR) of the rest, one per period (DIA,
-- SEM, MES, ANI) after the sale date, the last one taking the cents left over. All are pending (PEN) with the
-- lowest-id method of the form of credit. No row (nothing to read back) when the sale cannot be scheduled.
CREATE PROCEDURE Pagos_Generar(IN P_IdVenta INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_n INT UNSIGNED DEFAULT 0;
	DECLARE v_unidad VARCHAR(3);
	DECLARE v_metodo INT UNSIGNED;
	DECLARE v_enganche, v_resto, v_cuota DECIMAL(18,2) DEFAULT 0;
	DECLARE v_fecha DATETIME;
	SELECT IFNULL(pl.Duracion, 0), pl.CveTipo, (SELECT MIN(IdMetodoPago) FROM FormasCreditoMetodosPago WHERE IdFormaCredito = pc.IdFormaCredito),
		v.Enganche, v.Importe, v.FechaVenta
	INTO v_n, v_unidad, v_metodo, v_enganche, v_resto, v_fecha
	FROM Ventas v JOIN PoliticasCredito pc ON pc.Id = v.IdPolitica LEFT JOIN Plazos pl ON pl.Id = pc.IdPlazo
	WHERE v.Id = P_IdVenta AND v.CveStatus = 'AUT' AND NOT EXISTS (SELECT 1 FROM Pagos WHERE IdVenta = P_IdVenta AND CveStatus <> 'CAN');
	IF v_n = 0 THEN
		SET v_enganche = v_resto, v_resto = 0;
	ELSE
		SET v_resto = v_resto - v_enganche, v_cuota = TRUNCATE(v_resto / v_n, 2);
	END IF;
	INSERT INTO Pagos (IdVenta, IdMetodoPago, Importe, FechaProgramada, CveTipo, CveStatus, ModificadoPor)
	WITH RECURSIVE s (k) AS (SELECT 0 UNION ALL SELECT k + 1 FROM s WHERE k < v_n)
	SELECT P_IdVenta, v_metodo, IF(k = 0, v_enganche, IF(k < v_n, v_cuota, v_resto - v_cuota * (v_n - 1))),
		CASE v_unidad WHEN 'DIA' THEN v_fecha + INTERVAL k DAY WHEN 'SEM' THEN v_fecha + INTERVAL k WEEK
			WHEN 'ANI' THEN v_fecha + INTERVAL k YEAR ELSE v_fecha + INTERVAL k MONTH END,
		IF(k = 0, 'CON', 'PAR'), 'PEN', P_Usuario
	FROM s WHERE v_metodo IS NOT NULL AND (k > 0 OR v_enganche > 0);
END;;

-- P_IdPago 0 inserts a pending payment of the sale and returns its id; an existing pending payment of the sale is
-- updated instead; 0 back otherwise. A date below year 1000 (DateTime.MinValue) schedules it now.
CREATE PROCEDURE Pagos_InsertarR(INOUT P_IdPago INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_FechaProgramada DATETIME, IN P_Importe DECIMAL(18,2), IN P_IdMetodoPago INT UNSIGNED, IN P_Tipo VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_fecha DATETIME DEFAULT IF(P_FechaProgramada IS NULL OR P_FechaProgramada < '1000-01-01', NOW(), P_FechaProgramada);
	IF P_IdPago = 0 AND EXISTS (SELECT 1 FROM Ventas WHERE Id = P_IdVenta) THEN
		INSERT INTO Pagos (IdVenta, IdMetodoPago, Importe, FechaProgramada, CveTipo, CveStatus, ModificadoPor)
		VALUES (P_IdVenta, P_IdMetodoPago, P_Importe, v_fecha, P_Tipo, 'PEN', P_Usuario);
		SET P_IdPago = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago AND IdVenta = P_IdVenta AND CveStatus = 'PEN') THEN
		UPDATE Pagos SET IdMetodoPago = P_IdMetodoPago, Importe = P_Importe, FechaProgramada = v_fecha, CveTipo = P_Tipo, ModificadoPor = P_Usuario
		WHERE Id = P_IdPago;
	ELSE
		SET P_IdPago = 0;
	END IF;
END;;

-- Pagos_InsertarR for a payment tied to a comprobante.
CREATE PROCEDURE Pagos_InsertarS(INOUT P_IdPago INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdComprobante INT UNSIGNED, IN P_FechaProgramada DATETIME, IN P_Importe DECIMAL(18,2), IN P_IdMetodoPago INT UNSIGNED, IN P_Tipo VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	CALL Pagos_InsertarR(P_IdPago, P_IdVenta, P_FechaProgramada, P_Importe, P_IdMetodoPago, P_Tipo, P_Usuario);
	UPDATE Pagos SET IdComprobante = P_IdComprobante WHERE Id = P_IdPago;
END;;

-- Collects a payment (neither applied nor cancelled) in an open cash movement: APL now, with the method, the amount
-- collected (callers create any remainder) and the credit balance it is paid from (0: none).
CREATE PROCEDURE Pagos_Pagar(IN P_IdMovimientoCaja INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_IdMetodoPago INT UNSIGNED, IN P_Importe DECIMAL(18,2), IN P_Usuario INT UNSIGNED, IN P_IdSaldo INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago AND CveStatus NOT IN ('APL', 'CAN')) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no existe, ya está aplicado o está cancelado.';
	END IF;
	IF NOT EXISTS (SELECT 1 FROM MovimientosCaja WHERE Id = P_IdMovimientoCaja AND CveStatus = 'ABI') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El movimiento de caja no está abierto.';
	END IF;
	IF IFNULL(P_Importe, 0) <= 0 OR NOT EXISTS (SELECT 1 FROM MetodosPago WHERE Id = P_IdMetodoPago) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Falta el método de pago o el importe.';
	END IF;
	UPDATE Pagos SET CveStatus = 'APL', IdMetodoPago = P_IdMetodoPago, Importe = P_Importe, IdSaldoAFavor = IFNULL(P_IdSaldo, 0),
		IdMovimiento = P_IdMovimientoCaja, FechaPago = NOW(), ModificadoPor = P_Usuario
	WHERE Id = P_IdPago;
END;;

-- A payment due on delivery is collected like any other (Pagos_Pagar), with no credit balance.
CREATE PROCEDURE Pagos_CobrarAlEntregar(IN P_IdMovimientoCaja INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_IdMetodoPago INT UNSIGNED, IN P_Importe DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	CALL Pagos_Pagar(P_IdMovimientoCaja, P_IdPago, P_IdMetodoPago, P_Importe, P_Usuario, 0);
END;;

-- Un-applies a payment collected in this cash movement while it is open: back to PEN, out of the movement, and the
-- credit balance it was paid from gets the amount back.
CREATE PROCEDURE Pagos_Desaplicar(IN P_IdPago INT UNSIGNED, IN P_IdMovimientoCaja INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos p JOIN MovimientosCaja m ON m.Id = p.IdMovimiento
		WHERE p.Id = P_IdPago AND p.CveStatus = 'APL' AND p.IdMovimiento = P_IdMovimientoCaja AND m.CveStatus = 'ABI') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no se cobró en este movimiento de caja abierto.';
	END IF;
	UPDATE SaldosAFavor s JOIN Pagos p ON p.IdSaldoAFavor = s.Id
	SET s.CveStatus = IF(s.CveStatus = 'COM', 'NUE', s.CveStatus), s.Saldo = s.Saldo + p.Importe WHERE p.Id = P_IdPago;
	UPDATE Pagos SET CveStatus = 'PEN', IdMovimiento = 0, FechaPago = NULL, IdSaldoAFavor = 0, ModificadoPor = P_Usuario WHERE Id = P_IdPago;
END;;

-- Cancels a payment with a note; a collected one gives the credit balance it was paid from its amount back.
CREATE PROCEDURE Pagos_CancelarConObservaciones(IN P_IdPago INT UNSIGNED, IN P_Observaciones VARCHAR(500), IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no existe o ya está cancelado.';
	END IF;
	UPDATE SaldosAFavor s JOIN Pagos p ON p.IdSaldoAFavor = s.Id
	SET s.CveStatus = IF(s.CveStatus = 'COM', 'NUE', s.CveStatus), s.Saldo = s.Saldo + p.Importe WHERE p.Id = P_IdPago AND p.IdMovimiento <> 0;
	UPDATE Pagos SET CveStatus = 'CAN', Observaciones = P_Observaciones, ModificadoPor = P_Usuario WHERE Id = P_IdPago;
END;;

-- Moves a collection from an applied payment (origin, amount A) to a pending payment of the same sale (destination,
-- amount D), which takes its movement, method, date and balance for LEAST(A, D). A < D: the destination's unpaid
-- D - A becomes a new pending payment. A > D: the origin keeps A - D collected and its unpaid D becomes a new
-- pending payment. A = D: the origin just goes back to pending. P_IdPagoSaldo returns the new payment, or 0.
CREATE PROCEDURE Pagos_Intercambiar(INOUT P_IdPagoSaldo INT UNSIGNED, IN P_IdOrigen INT UNSIGNED, IN P_IdDestino INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_a, v_d DECIMAL(18,2);
	SELECT o.Importe, d.Importe INTO v_a, v_d FROM Pagos o JOIN Pagos d ON d.IdVenta = o.IdVenta
	WHERE o.Id = P_IdOrigen AND o.CveStatus = 'APL' AND d.Id = P_IdDestino AND d.CveStatus = 'PEN';
	IF v_a IS NULL THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago origen debe estar aplicado y el destino pendiente, en la misma venta.';
	END IF;
	SET P_IdPagoSaldo = 0;
	IF v_a <> v_d THEN
		INSERT INTO Pagos (IdVenta, IdMetodoPago, Importe, FechaProgramada, CveTipo, CveStatus, ModificadoPor)
		SELECT IdVenta, IdMetodoPago, IF(v_a < v_d, v_d - v_a, v_d), FechaProgramada, CveTipo, 'PEN', P_Usuario
		FROM Pagos WHERE Id = IF(v_a < v_d, P_IdDestino, P_IdOrigen);
		SET P_IdPagoSaldo = LAST_INSERT_ID();
	END IF;
	UPDATE Pagos d JOIN Pagos o ON o.Id = P_IdOrigen
	SET d.CveStatus = 'APL', d.IdMetodoPago = o.IdMetodoPago, d.IdSaldoAFavor = o.IdSaldoAFavor, d.IdMovimiento = o.IdMovimiento,
		d.FechaPago = o.FechaPago, d.Importe = LEAST(v_a, v_d), d.ModificadoPor = P_Usuario
	WHERE d.Id = P_IdDestino;
	UPDATE Pagos SET CveStatus = IF(v_a > v_d, 'APL', 'PEN'), Importe = IF(v_a > v_d, v_a - v_d, v_a), IdMovimiento = IF(v_a > v_d, IdMovimiento, 0),
		FechaPago = IF(v_a > v_d, FechaPago, NULL), IdSaldoAFavor = IF(v_a > v_d, IdSaldoAFavor, 0), ModificadoPor = P_Usuario
	WHERE Id = P_IdOrigen;
END;;

-- Ties the payment to its receipt.
CREATE PROCEDURE Pagos_AsociarConComprobante(IN P_IdPago INT UNSIGNED, IN P_IdComprobante INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago) OR NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IdComprobante) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago o el comprobante no existe.';
	END IF;
	UPDATE Pagos SET IdComprobante = P_IdComprobante WHERE Id = P_IdPago;
END;;

DELIMITER ;

DELIMITER ;;

-- A sale's payments with one status (TOD: all).
CREATE PROCEDURE Pagos_ObtenerPorVentaStatus(IN P_IdVenta INT UNSIGNED, IN P_CveStatus VARCHAR(3))
BEGIN
	SELECT * FROM Pagos WHERE IdVenta = P_IdVenta AND (IFNULL(P_CveStatus, 'TOD') = 'TOD' OR CveStatus = P_CveStatus) ORDER BY FechaProgramada, Id;
END;;

-- Links the payment to its receipt, keeping the parent invoice's series, folio and status as they were then.
CREATE PROCEDURE Pagos_AsociarComprobante(IN P_IdPago INT UNSIGNED, IN P_IdComprobante INT UNSIGNED, IN P_SerieOriginal VARCHAR(10), IN P_FolioOriginal INT UNSIGNED, IN P_CveStatusOriginal VARCHAR(3))
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago) OR NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IdComprobante) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago o el comprobante no existe.';
	END IF;
	UPDATE Pagos SET IdComprobante = P_IdComprobante, SerieOriginal = P_SerieOriginal, FolioOriginal = P_FolioOriginal, CveStatusOriginal = P_CveStatusOriginal
	WHERE Id = P_IdPago;
END;;

DELIMITER ;

DELIMITER ;;

-- Commissions are the payments of type COM (TipoPago.PagoComision, as BMCajas.GenerarPagoUltracredito creates them)
-- collected at the till (APL). One is invoiced while a live (not cancelled) invoice bills it (ComprobantesPagoComisiones).

-- The id of the live invoice that bills the commission payment, or 0.
CREATE PROCEDURE Pagos_ComisionFacturada(IN P_IdPago INT UNSIGNED)
BEGIN
	SELECT IFNULL(MAX(cp.IdComprobante), 0) FROM ComprobantesPagoComisiones cp JOIN Comprobantes f ON f.Id = cp.IdComprobante
	WHERE cp.IdPago = P_IdPago AND f.CveStatus <> 'CAN';
END;;

-- The commissions collected in a branch's cash movements that no live invoice bills yet.
CREATE PROCEDURE Pagos_ObtenerComisionesSinFacturar(IN P_IdSucursal INT UNSIGNED)
BEGIN
	SELECT p.* FROM Pagos p JOIN MovimientosCaja m ON m.Id = p.IdMovimiento
	WHERE m.IdSucursal = P_IdSucursal AND p.CveTipo = 'COM' AND p.CveStatus = 'APL' AND NOT EXISTS (SELECT 1 FROM ComprobantesPagoComisiones cp
		JOIN Comprobantes f ON f.Id = cp.IdComprobante WHERE cp.IdPago = p.Id AND f.CveStatus <> 'CAN')
	ORDER BY p.FechaPago, p.Id;
END;;

-- The commission payments an invoice bills.
CREATE PROCEDURE Pagos_ObtenerComisionesPorComprobante(IN P_IdComprobante INT UNSIGNED)
BEGIN
	SELECT p.* FROM ComprobantesPagoComisiones cp JOIN Pagos p ON p.Id = cp.IdPago WHERE cp.IdComprobante = P_IdComprobante ORDER BY p.Id;
END;;

DELIMITER ;

DELIMITER ;;

-- Comprobantes: the (first) payment tied to a comprobante.
CREATE PROCEDURE Pagos_ObtenerPorComprobante(IN P_IdComprobante INT UNSIGNED)
BEGIN
	SELECT * FROM Pagos WHERE IdComprobante = P_IdComprobante ORDER BY Id LIMIT 1;
END;;

-- Changes the method (and the credit balance, 0: none) of a payment that is not cancelled; fails when the payment or
-- the method does not exist.
CREATE PROCEDURE Pagos_Actualizar(IN P_ID INT UNSIGNED, IN P_IdMetodoPago INT UNSIGNED, IN P_IdUsuario INT UNSIGNED, IN P_IdSaldoAFavor INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_ID AND CveStatus <> 'CAN') OR NOT EXISTS (SELECT 1 FROM MetodosPago WHERE Id = P_IdMetodoPago) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago o el método de pago no existe.';
	END IF;
	UPDATE Pagos SET IdMetodoPago = P_IdMetodoPago, IdSaldoAFavor = IFNULL(P_IdSaldoAFavor, 0), ModificadoPor = P_IdUsuario WHERE Id = P_ID;
END;;

DELIMITER ;

DELIMITER ;;

-- Ultracrédito payments and counter-receipts.

-- The collection payments linked to a credit instalment.
CREATE PROCEDURE Pagos_ObtenerPorPagoUltracredito(IN P_IdPagoCredito INT UNSIGNED)
BEGIN
	SELECT p.* FROM PagosUltraCreditosPagos l JOIN Pagos p ON p.Id = l.IdPago WHERE l.IdPagoCredito = P_IdPagoCredito ORDER BY p.FechaProgramada, p.Id;
END;;

-- A settlement in kind (dación en pago) is applied in the cash movement like any payment (Pagos_Pagar).
CREATE PROCEDURE Pagos_PagarDacion(IN P_IdMovimientoCaja INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_IdMetodoPago INT UNSIGNED, IN P_Importe DECIMAL(18,2), IN P_Usuario INT UNSIGNED, IN P_IdSaldo INT UNSIGNED)
BEGIN
	CALL Pagos_Pagar(P_IdMovimientoCaja, P_IdPago, P_IdMetodoPago, P_Importe, P_Usuario, P_IdSaldo);
END;;

-- Stores the id that CrediErp gave the payment reported to it.
CREATE PROCEDURE Pagos_Actualizaridpagoweb(IN P_IdPago INT UNSIGNED, IN P_Idpagoweb INT)
BEGIN
	UPDATE Pagos SET IdPagoWeb = P_Idpagoweb WHERE Id = P_IdPago;
END;;

-- The id of the live (not cancelled) counter-receipt that holds the payment, or 0.
CREATE PROCEDURE Pagos_PagoEnContrarecibo(IN P_IdPago INT UNSIGNED)
BEGIN
	SELECT IFNULL(MAX(c.Id), 0) FROM ContrarecibosPagos cp JOIN Contrarecibos c ON c.Id = cp.IdContrarecibo WHERE cp.IdPago = P_IdPago AND c.CveStatus <> 'CAN';
END;;

-- The Ultracrédito payments that the credit provider owes (collected, APL, with a credit method: MetodosPago.CveCredito
-- S) collected on the day of P_Fecha (NULL: any day) that no live counter-receipt holds yet.
CREATE PROCEDURE Pagos_ObtenerParaContrareciboUltrahogar(IN P_Fecha DATETIME)
BEGIN
	SELECT p.* FROM Pagos p JOIN MetodosPago m ON m.Id = p.IdMetodoPago
	WHERE m.CveCredito = 'S' AND p.CveStatus = 'APL' AND (P_Fecha IS NULL OR DATE(p.FechaPago) = DATE(P_Fecha))
		AND NOT EXISTS (SELECT 1 FROM ContrarecibosPagos cp JOIN Contrarecibos c ON c.Id = cp.IdContrarecibo WHERE cp.IdPago = p.Id AND c.CveStatus <> 'CAN')
	ORDER BY p.FechaPago, p.Id;
END;;

CREATE PROCEDURE Pagos_ObtenerUltracreditosSinContrarecibo()
BEGIN
	CALL Pagos_ObtenerParaContrareciboUltrahogar(NULL);
END;;

-- The payments in a counter-receipt.
CREATE PROCEDURE Pagos_ObtenerPagosPorContrarecibo(IN P_IdContrarecibo INT UNSIGNED)
BEGIN
	SELECT p.* FROM ContrarecibosPagos cp JOIN Pagos p ON p.Id = cp.IdPago WHERE cp.IdContrarecibo = P_IdContrarecibo ORDER BY p.Id;
END;;

DELIMITER ;
