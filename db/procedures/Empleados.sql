DELIMITER ;;

-- Whether the employee holds the permission (Privilegios.ValidarPermiso).
CREATE PROCEDURE Empleados_TienePermiso(IN P_IdEmpleado INT UNSIGNED, IN P_CvePermiso VARCHAR(60))
BEGIN
	SELECT EXISTS (SELECT 1 FROM EmpleadosPermisos WHERE IdEmpleado = P_IdEmpleado AND CvePermiso = P_CvePermiso);
END;;

DELIMITER ;
