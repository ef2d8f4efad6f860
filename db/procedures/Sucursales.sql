DELIMITER ;;

CREATE PROCEDURE Sucursales_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Sucursales WHERE Id = P_Id;
END;;

DELIMITER ;
DELIMITER ;;

CREATE PROCEDURE Sucursales_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT s.* FROM Ventas v JOIN Sucursales s ON s.Id = v.IdSucursal WHERE v.Id = P_IdVenta;
END;;

DELIMITER ;
