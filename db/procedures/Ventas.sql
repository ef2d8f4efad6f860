DELIMITER ;;

-- A sale with its client's name and its balance: Importe less its payments collected at the till (not cancelled) and
-- less the commissions that its live invoices bill (a commission sale is paid by them).
CREATE PROCEDURE Ventas_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT v.*, c.Nombre AS NombreCliente,
		v.Importe - IFNULL((SELECT SUM(p.Importe) FROM Pagos p WHERE p.IdVenta = v.Id AND p.IdMovimiento <> 0 AND p.CveStatus <> 'CAN'), 0)
		- IFNULL((SELECT SUM(p.Importe) FROM Comprobantes f JOIN ComprobantesPagoComisiones cp ON cp.IdComprobante = f.Id JOIN Pagos p ON p.Id = cp.IdPago
			WHERE f.IdVenta = v.Id AND f.CveStatus <> 'CAN'), 0) AS Saldo
	FROM Ventas v LEFT JOIN Clientes c ON c.Id = v.IdCliente
	WHERE v.Id = P_Id;
END;;

DELIMITER ;

DELIMITER ;;

-- P_Id 0 inserts the sale and returns its id; otherwise updates that row (0 back when absent). P_Saldo is ignored:
-- the balance is computed by Ventas_ObtenerPorId.
CREATE PROCEDURE Ventas_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdCliente INT UNSIGNED, IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED, IN P_IdSucursal INT UNSIGNED, IN P_IdVendedor INT UNSIGNED, IN P_IdPolitica INT UNSIGNED, IN P_FechaVenta DATETIME, IN P_Subtotal DECIMAL(18,2), IN P_Impuesto DECIMAL(18,2), IN P_PorcentajeImpuesto DECIMAL(7,4), IN P_Importe DECIMAL(18,2), IN P_Descuento DECIMAL(18,2), IN P_Enganche DECIMAL(18,2), IN P_Saldo DECIMAL(18,2), IN P_CveTipo VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_CveCobrada VARCHAR(1), IN P_CveFacturada VARCHAR(1), IN P_CveFinalizado VARCHAR(1), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Ventas (IdCliente, IdRazonSocial, IdDireccion, IdSucursal, IdVendedor, IdPolitica, FechaVenta, Subtotal, Impuesto, PorcentajeImpuesto,
			Importe, Descuento, Enganche, CveTipo, CveStatus, CveCobrada, CveFacturada, CveFinalizado, ModificadoPor)
		VALUES (P_IdCliente, P_IdRazonSocial, P_IdDireccion, P_IdSucursal, P_IdVendedor, P_IdPolitica, P_FechaVenta, P_Subtotal, P_Impuesto, P_PorcentajeImpuesto,
			P_Importe, P_Descuento, P_Enganche, P_CveTipo, P_CveStatus, P_CveCobrada, P_CveFacturada, P_CveFinalizado, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Ventas WHERE Id = P_Id) THEN
		UPDATE Ventas SET IdCliente = P_IdCliente, IdRazonSocial = P_IdRazonSocial, IdDireccion = P_IdDireccion, IdSucursal = P_IdSucursal,
			IdVendedor = P_IdVendedor, IdPolitica = P_IdPolitica, FechaVenta = P_FechaVenta, Subtotal = P_Subtotal, Impuesto = P_Impuesto,
			PorcentajeImpuesto = P_PorcentajeImpuesto, Importe = P_Importe, Descuento = P_Descuento, Enganche = P_Enganche, CveTipo = P_CveTipo,
			CveStatus = P_CveStatus, CveCobrada = P_CveCobrada, CveFacturada = P_CveFacturada, CveFinalizado = P_CveFinalizado, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Processes a sale that is not cancelled: its pending authorizations are recorded anew, one per rule it breaks:
-- (1) its lines agree with its totals: one live line (not CAN) at least, each with Cantidad x PrecioUnitario - Descuento
-- + Impuesto = Importe, adding up to the sale's Importe and Impuesto, and Subtotal + Impuesto = Importe;
-- (2) its credit policy exists; (3) a sale saved as paid (PAG) is paid at once, so its policy has no term (IdPlazo 0).
-- A sale that breaks none keeps its status; one that breaks any goes back to AUT (not paid, not collected).
CREATE PROCEDURE Ventas_Procesar(IN P_IdVenta INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Ventas WHERE Id = P_IdVenta AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La venta no existe o está cancelada.';
	END IF;
	DELETE FROM Autorizaciones WHERE IdVenta = P_IdVenta;
	INSERT INTO Autorizaciones (IdVenta, Descripcion, Fecha, ModificadoPor)
	SELECT v.Id, r.Descripcion, NOW(), P_Usuario
	FROM Ventas v LEFT JOIN PoliticasCredito pc ON pc.Id = v.IdPolitica
		JOIN (SELECT 1 AS n, 'Los renglones de la venta no cuadran con sus importes.' AS Descripcion
			UNION ALL SELECT 2, 'La política de crédito de la venta no existe.'
			UNION ALL SELECT 3, 'La venta a crédito no puede registrarse pagada.') r
	WHERE v.Id = P_IdVenta AND CASE r.n
		WHEN 1 THEN NOT (v.Subtotal + v.Impuesto = v.Importe AND IFNULL((SELECT COUNT(*) > 0 AND SUM(d.Importe) = v.Importe AND SUM(d.Impuesto) = v.Impuesto
			AND SUM(d.Cantidad * d.PrecioUnitario - d.Descuento + d.Impuesto <> d.Importe) = 0 FROM VentasDetalle d WHERE d.IdVenta = v.Id AND d.CveStatus <> 'CAN'), 0))
		WHEN 2 THEN pc.Id IS NULL
		ELSE v.CveStatus = 'PAG' AND pc.IdPlazo <> 0 END;
	UPDATE Ventas SET CveStatus = 'AUT', CveCobrada = 'N', ModificadoPor = P_Usuario
	WHERE Id = P_IdVenta AND EXISTS (SELECT 1 FROM Autorizaciones WHERE IdVenta = P_IdVenta);
END;;

-- Last step of invoicing commissions: the sale's live invoice must bill commissions that add up to the sale's Importe;
-- the sale is then invoiced, collected and finished.
CREATE PROCEDURE Ventas_FinalizarComisiones(IN P_IdVenta INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Ventas v WHERE v.Id = P_IdVenta AND v.Importe = (SELECT SUM(p.Importe) FROM Comprobantes f
		JOIN ComprobantesPagoComisiones cp ON cp.IdComprobante = f.Id JOIN Pagos p ON p.Id = cp.IdPago WHERE f.IdVenta = v.Id AND f.CveStatus <> 'CAN')) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Las comisiones facturadas no suman el importe de la venta.';
	END IF;
	UPDATE Ventas SET CveFacturada = 'S', CveCobrada = 'S', CveFinalizado = 'S', ModificadoPor = P_Usuario WHERE Id = P_IdVenta;
END;;

DELIMITER ;

DELIMITER ;;

-- The sale of a customer credit (CreditoRealClientes.Id), read like Ventas_ObtenerPorId.
CREATE PROCEDURE Ventas_ObtenerPorUltracredito(IN P_IdCredito INT UNSIGNED)
BEGIN
	DECLARE v_venta INT UNSIGNED DEFAULT (SELECT IdVenta FROM CreditoRealClientes WHERE Id = P_IdCredito);
	CALL Ventas_ObtenerPorId(v_venta);
END;;

DELIMITER ;
