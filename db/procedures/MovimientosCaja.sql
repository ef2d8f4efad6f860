DELIMITER ;;

CREATE PROCEDURE MovimientosCaja_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM MovimientosCaja WHERE Id = P_Id;
END;;

-- The user's open movement at the branch; when there is none, opens one on an active register of the
-- branch that has no open movement. No row when the branch has no free register.
CREATE PROCEDURE MovimientosCaja_ObtenerAbierta(INOUT P_Id INT UNSIGNED, IN P_IdSucursal INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_caja INT UNSIGNED;
	SET P_Id = (SELECT MIN(Id) FROM MovimientosCaja WHERE IdSucursal = P_IdSucursal AND IdUsuario = P_Usuario AND CveStatus = 'ABI');
	IF P_Id IS NULL THEN
		SET v_caja = (SELECT MIN(c.Id) FROM Cajas c WHERE c.IdSucursal = P_IdSucursal AND c.CveStatus = 'ACT'
			AND NOT EXISTS (SELECT 1 FROM MovimientosCaja m WHERE m.IdCaja = c.Id AND m.CveStatus = 'ABI'));
		IF v_caja IS NOT NULL THEN
			INSERT INTO MovimientosCaja (IdCaja, IdSucursal, IdUsuario, FechaApertura, CveStatus) VALUES (v_caja, P_IdSucursal, P_Usuario, NOW(), 'ABI');
			SET P_Id = LAST_INSERT_ID();
		END IF;
	END IF;
	SELECT * FROM MovimientosCaja WHERE Id = P_Id;
	SET P_Id = IFNULL(P_Id, 0);
END;;

-- Filters: opening date range (minimum date: open), register, branch and user (0: any), status; P_Pagina 0 returns all rows.
CREATE PROCEDURE MovimientosCaja_Obtener(IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_IdCaja INT UNSIGNED, IN P_IdSucursal INT UNSIGNED, IN P_IdUsuario INT UNSIGNED, IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM MovimientosCaja
	WHERE (P_FechaInicial IS NULL OR P_FechaInicial < '1000-01-01' OR FechaApertura >= P_FechaInicial)
		AND (P_FechaFinal IS NULL OR P_FechaFinal < '1000-01-01' OR FechaApertura <= P_FechaFinal)
		AND (P_IdCaja = 0 OR IdCaja = P_IdCaja) AND (P_IdSucursal = 0 OR IdSucursal = P_IdSucursal)
		AND (P_IdUsuario = 0 OR IdUsuario = P_IdUsuario) AND CveStatus = P_CveStatus
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- Records that the user validated the movement; fails when the movement does not exist.
CREATE PROCEDURE MovimientosCaja_Validar(IN P_IdMovimiento INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM MovimientosCaja WHERE Id = P_IdMovimiento) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El movimiento de caja no existe.';
	END IF;
	UPDATE MovimientosCaja SET ValidadoPor = P_Usuario, FechaValidacion = NOW() WHERE Id = P_IdMovimiento;
END;;

-- Closes the open movement of that register; P_IdMovimiento comes back 0 when there is none.
CREATE PROCEDURE MovimientosCaja_Cerrar(INOUT P_IdMovimiento INT UNSIGNED, IN P_IdCaja INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE MovimientosCaja SET CveStatus = 'CER', FechaCierre = NOW() WHERE Id = P_IdMovimiento AND IdCaja = P_IdCaja AND CveStatus = 'ABI';
	IF ROW_COUNT() = 0 THEN
		SET P_IdMovimiento = 0;
	END IF;
END;;

DELIMITER ;
