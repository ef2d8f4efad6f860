DELIMITER ;;

-- The form of credit of the sale's policy.
CREATE PROCEDURE FormasCredito_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT f.* FROM Ventas v JOIN PoliticasCredito p ON p.Id = v.IdPolitica JOIN FormasCredito f ON f.Id = p.IdFormaCredito
	WHERE v.Id = P_IdVenta;
END;;

DELIMITER ;
DELIMITER ;;

-- The form of credit of the policy of the comprobante's sale.
CREATE PROCEDURE FormasCredito_ObtenerPorComprobante(IN P_IdComprobante INT UNSIGNED)
BEGIN
	SELECT f.* FROM Comprobantes c JOIN Ventas v ON v.Id = c.IdVenta JOIN PoliticasCredito p ON p.Id = v.IdPolitica
		JOIN FormasCredito f ON f.Id = p.IdFormaCredito
	WHERE c.Id = P_IdComprobante;
END;;

DELIMITER ;
