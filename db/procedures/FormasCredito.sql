DELIMITER ;;

-- The form of credit of the sale's policy.
CREATE PROCEDURE FormasCredito_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT f.* FROM Ventas v JOIN PoliticasCredito p ON p.Id = v.IdPolitica JOIN FormasCredito f ON f.Id = p.IdFormaCredito
	WHERE v.Id = P_IdVenta;
END;;

DELIMITER ;
