DELIMITER ;;

-- A sale with its client's name and its balance: Importe less its payments collected at the till (not cancelled).
CREATE PROCEDURE Ventas_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT v.*, c.Nombre AS NombreCliente,
		v.Importe - IFNULL((SELECT SUM(p.Importe) FROM Pagos p WHERE p.IdVenta = v.Id AND p.IdMovimiento <> 0 AND p.CveStatus <> 'CAN'), 0) AS Saldo
	FROM Ventas v LEFT JOIN Clientes c ON c.Id = v.IdCliente
	WHERE v.Id = P_Id;
END;;

DELIMITER ;
