DELIMITER ;;

-- The stamped comprobantes being cancelled: cancelled here while their stamp is still live (the SAT cancellation is
-- pending until Comprobantes_CancelarTimbre), with the UUID, RFC and amount the SAT status query takes and the status
-- last stored.
CREATE PROCEDURE comprobantes_tablacancelados()
BEGIN
	SELECT c.Id, c.Serie, c.Folio, t.UUID AS Foliohacienda, r.RFC AS Rfc, c.Importe AS IMPORTEHACIENDA, c.CveSatStatus AS SatEstatus
	FROM Comprobantes c JOIN Timbres t ON t.IdComprobante = c.Id LEFT JOIN RazonesSociales r ON r.Id = c.IdRazonSocial
	WHERE c.CveStatus = 'CAN' AND t.CveStatus <> 'CAN'
	ORDER BY c.Id;
END;;

-- Stores the SAT status code answered for the stamp with that UUID.
CREATE PROCEDURE comprobantes_ActualizarSatestatus(IN P_estatus VARCHAR(10), IN P_folio VARCHAR(36))
BEGIN
	UPDATE Comprobantes c JOIN Timbres t ON t.IdComprobante = c.Id SET c.CveSatStatus = P_estatus WHERE t.UUID = P_folio;
END;;

DELIMITER ;
