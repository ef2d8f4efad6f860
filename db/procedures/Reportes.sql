DELIMITER ;;

-- The branch's cut of that day by payment method: count and total of the payments taken at its till (P_IdUsuario unused).
CREATE PROCEDURE Reportes_CierreDeCajafaccontabilidad(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT pc.IdMetodoPago, mp.Nombre AS MetodoPago, COUNT(*) AS Pagos, SUM(pc.Importe) AS Importe
	FROM PagosCorte pc LEFT JOIN MetodosPago mp ON mp.Id = pc.IdMetodoPago
	WHERE pc.IdSucursal = P_Idsucursal AND pc.Fecha = DATE(P_Fecha)
	GROUP BY pc.IdMetodoPago, mp.Nombre ORDER BY pc.IdMetodoPago;
END;;

DELIMITER ;
