DELIMITER ;;

-- Ledger previews list the policy's entries; P_Bandera <> 0 generates the policy (marks its entries Generada '1').
CREATE PROCEDURE poliza_Consultacompaccorte2(IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED, IN P_Bandera INT)
BEGIN
	IF P_Bandera <> 0 THEN
		UPDATE PartidasCorte SET Generada = '1' WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha);
	END IF;
	SELECT * FROM PartidasCorte WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha) ORDER BY Id;
END;;

CREATE PROCEDURE poliza_consultacompacproveedoresEgresos(IN P_Fecha DATETIME, IN P_Cuentaclave VARCHAR(60), IN P_referenciaclave VARCHAR(60), IN P_Bandera INT)
BEGIN
	IF P_Bandera <> 0 THEN
		UPDATE PartidasProveedores SET Generada = '1' WHERE Fecha = DATE(P_Fecha) AND CuentaClave = P_Cuentaclave AND ReferenciaClave = P_referenciaclave;
	END IF;
	SELECT * FROM PartidasProveedores WHERE Fecha = DATE(P_Fecha) AND CuentaClave = P_Cuentaclave AND ReferenciaClave = P_referenciaclave ORDER BY Id;
END;;

-- Credit-note entries carry no date: the policy is the comprobante's, P_Fecha is not used.
CREATE PROCEDURE poliza_consultacompacproveedoresEgresosNC(IN P_idcomprobante INT UNSIGNED, IN P_Fecha DATETIME, IN P_Bandera INT)
BEGIN
	IF P_Bandera <> 0 THEN
		UPDATE PartidasProveedoresNC SET Generada = '1' WHERE IdComprobante = P_idcomprobante;
	END IF;
	SELECT * FROM PartidasProveedoresNC WHERE IdComprobante = P_idcomprobante ORDER BY Id;
END;;

-- Sets (P_autorizado <> 0) or clears the authorization of the policy's entries; returns how many.
CREATE PROCEDURE poliza_actualizacontrolproveedoresEgresos(IN P_Fecha DATETIME, IN P_Cuentaclave VARCHAR(60), IN P_referenciaclave VARCHAR(60), IN P_autorizado INT)
BEGIN
	UPDATE PartidasProveedores SET Autorizado = IF(P_autorizado <> 0, '1', '0')
	WHERE Fecha = DATE(P_Fecha) AND CuentaClave = P_Cuentaclave AND ReferenciaClave = P_referenciaclave;
	SELECT ROW_COUNT() AS Actualizadas;
END;;

CREATE PROCEDURE poliza_actualizacontrolproveedoresEgresosnc(IN P_idcomprobante INT UNSIGNED, IN P_autorizado INT)
BEGIN
	UPDATE PartidasProveedoresNC SET Autorizado = IF(P_autorizado <> 0, '1', '0') WHERE IdComprobante = P_idcomprobante;
	SELECT ROW_COUNT() AS Actualizadas;
END;;

DELIMITER ;
