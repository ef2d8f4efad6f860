DELIMITER ;;

-- The credit a sale was financed with (the newest one).
CREATE PROCEDURE CreditoRealClientes_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT * FROM CreditoRealClientes WHERE IdVenta = P_IdVenta ORDER BY Id DESC LIMIT 1;
END;;

DELIMITER ;
