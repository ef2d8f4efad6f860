DELIMITER ;;

-- A returned cheque: the cheques with this folio are cancelled first, then the payments they settled go back from
-- applied to pending, out of their cash movement.
CREATE PROCEDURE ChequesPagos_DesaplicarChequesantesdePagos(IN P_Folio VARCHAR(40))
BEGIN
	IF IFNULL(TRIM(P_Folio), '') = '' THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Falta el folio del cheque.';
	END IF;
	UPDATE Cheques SET CveStatus = 'CAN' WHERE Folio = P_Folio;
	UPDATE Pagos p JOIN Cheques c ON c.IdPago = p.Id SET p.CveStatus = 'PEN', p.IdMovimiento = 0, p.FechaPago = NULL
	WHERE c.Folio = P_Folio AND p.CveStatus = 'APL';
END;;

DELIMITER ;
