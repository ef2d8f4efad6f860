DELIMITER ;;

-- The payments a payment CFDI covers.
CREATE PROCEDURE ComprobantesPagos_Obtener(IN P_IdComprobante INT UNSIGNED)
BEGIN
	SELECT * FROM ComprobantesPagos WHERE IdComprobante = P_IdComprobante ORDER BY IdPago;
END;;

DELIMITER ;
