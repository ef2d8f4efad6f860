DELIMITER ;;

-- Links a commission payment (a collected payment of type COM) to the invoice that bills it; refused when the invoice
-- does not exist or another live (not cancelled) invoice bills the payment already.
CREATE PROCEDURE ComprobantesPagoComisiones_Asignar(IN P_IdComprobante INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IdComprobante AND CveStatus <> 'CAN')
		OR NOT EXISTS (SELECT 1 FROM Pagos WHERE Id = P_IdPago AND CveTipo = 'COM' AND CveStatus = 'APL') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El comprobante o la comisión no existe.';
	END IF;
	IF EXISTS (SELECT 1 FROM ComprobantesPagoComisiones cp JOIN Comprobantes f ON f.Id = cp.IdComprobante
		WHERE cp.IdPago = P_IdPago AND cp.IdComprobante <> P_IdComprobante AND f.CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La comisión ya está facturada.';
	END IF;
	INSERT INTO ComprobantesPagoComisiones (IdComprobante, IdPago, Fecha, ModificadoPor) VALUES (P_IdComprobante, P_IdPago, NOW(), P_Usuario)
	ON DUPLICATE KEY UPDATE ModificadoPor = P_Usuario;
END;;

DELIMITER ;
