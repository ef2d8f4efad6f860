DELIMITER ;;

-- The authorizations a sale waits for (recorded by Ventas_Procesar), oldest first.
CREATE PROCEDURE Autorizaciones_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT * FROM Autorizaciones WHERE IdVenta = P_IdVenta ORDER BY Id;
END;;

DELIMITER ;
