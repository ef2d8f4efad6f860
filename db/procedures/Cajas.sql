DELIMITER ;;

CREATE PROCEDURE Cajas_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Cajas WHERE Id = P_Id;
END;;

-- A branch's registers (0: every branch) with a series (empty: any) and status; P_Pagina 0 returns all rows.
CREATE PROCEDURE Cajas_Obtener(IN P_IdSucursal INT UNSIGNED, IN P_SerieFactura VARCHAR(10), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Cajas
	WHERE (P_IdSucursal = 0 OR IdSucursal = P_IdSucursal) AND (IFNULL(P_SerieFactura, '') = '' OR Serie = P_SerieFactura) AND CveStatus = P_CveStatus
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE Cajas_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdSucursal INT UNSIGNED, IN P_SerieFactura VARCHAR(10), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Cajas (IdSucursal, Serie, CveStatus, ModificadoPor) VALUES (P_IdSucursal, P_SerieFactura, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Cajas WHERE Id = P_Id) THEN
		UPDATE Cajas SET IdSucursal = P_IdSucursal, Serie = P_SerieFactura, CveStatus = P_CveStatus, ModificadoPor = P_Usuario WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

CREATE PROCEDURE Cajas_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE Cajas SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

-- The register's series for a comprobante type; a Factura without its own row takes the register's series.
CREATE PROCEDURE Cajas_ObtenerSerie(IN P_IdCaja INT UNSIGNED, IN P_CveTipo VARCHAR(3))
BEGIN
	SELECT IFNULL((SELECT Serie FROM CajasSeries WHERE IdCaja = P_IdCaja AND CveTipo = P_CveTipo),
		(SELECT Serie FROM Cajas WHERE Id = P_IdCaja AND P_CveTipo = 'FAC'));
END;;

DELIMITER ;

-- Cash cut of a branch and day. P_Fecha counts by its date; P_IdUsuario of the reads is not used.
DELIMITER ;;

-- The branch's cut of that day with its state (cvestatus '1' made, autorizado '1' authorized); no row before the cut.
CREATE PROCEDURE Cajas_consultarrealizarcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT Id, IdSucursal, Fecha, Importe, CveStatus AS cvestatus, Autorizado AS autorizado, RealizadoPor, FechaRealizado
	FROM Cortes WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha);
END;;

CREATE PROCEDURE Cajas_consultarautorizarcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT Id, IdSucursal, Fecha, Autorizado AS autorizado, AutorizadoPor, FechaAutorizado
	FROM Cortes WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha);
END;;

-- Makes the cut (made again while not authorized): the total of the day's payments taken at the branch's till.
CREATE PROCEDURE Cajas_realizarcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	INSERT IGNORE INTO Cortes (IdSucursal, Fecha) VALUES (P_Idsucursal, DATE(P_Fecha));
	UPDATE Cortes SET CveStatus = '1', RealizadoPor = P_IdUsuario, FechaRealizado = NOW(),
		Importe = (SELECT IFNULL(SUM(Importe), 0) FROM PagosCorte WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha))
	WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha) AND Autorizado = '0';
	CALL Cajas_consultarrealizarcorte(P_IdUsuario, P_Fecha, P_Idsucursal);
END;;

-- Authorizes a cut that was made; returns its authorization (no row when there is no cut that day).
CREATE PROCEDURE Cajas_autorizarcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	UPDATE Cortes SET Autorizado = '1', AutorizadoPor = P_IdUsuario, FechaAutorizado = NOW()
	WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha) AND CveStatus = '1' AND Autorizado = '0';
	CALL Cajas_consultarautorizarcorte(P_IdUsuario, P_Fecha, P_Idsucursal);
END;;

-- The day's payments taken at the branch's till with one payment method.
CREATE PROCEDURE Cajas_Obtenerdetallepormetodopago(IN P_Metodopago INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT * FROM PagosCorte WHERE IdSucursal = P_Idsucursal AND Fecha = DATE(P_Fecha) AND IdMetodoPago = P_Metodopago ORDER BY Id;
END;;

CREATE PROCEDURE Cajas_Obtenerfichasporcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT f.*, b.Nombre AS Banco FROM Fichas f LEFT JOIN Bancos b ON b.Id = f.IdBanco
	WHERE f.IdSucursal = P_Idsucursal AND f.Fecha = DATE(P_Fecha) ORDER BY f.Id;
END;;

CREATE PROCEDURE Cajas_Obtenervauchersporcorte(IN P_IdUsuario INT UNSIGNED, IN P_Fecha DATETIME, IN P_Idsucursal INT UNSIGNED)
BEGIN
	SELECT v.*, b.Nombre AS Banco FROM Vouchers v LEFT JOIN Bancos b ON b.Id = v.IdBanco
	WHERE v.IdSucursal = P_Idsucursal AND v.Fecha = DATE(P_Fecha) ORDER BY v.Id;
END;;

CREATE PROCEDURE Cajas_AplicaFicha(IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_Idbanco INT UNSIGNED, IN P_Fechadep DATETIME, IN P_Tipoficha VARCHAR(20), IN P_Importe DECIMAL(18,2), IN P_Refere VARCHAR(60), IN P_Importec DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO Fichas (IdSucursal, Fecha, IdBanco, FechaDeposito, TipoFicha, Importe, Referencia, ImporteC, ModificadoPor)
	VALUES (P_Idsucursal, DATE(P_FechaInicial), P_Idbanco, P_Fechadep, P_Tipoficha, P_Importe, P_Refere, IFNULL(P_Importec, 0), P_Usuario);
END;;

CREATE PROCEDURE Cajas_ModiFicha(IN P_Idficha INT UNSIGNED, IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_Idbanco INT UNSIGNED, IN P_Fechadep DATETIME, IN P_Tipoficha VARCHAR(20), IN P_Importe DECIMAL(18,2), IN P_Refere VARCHAR(60), IN P_Importec DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE Fichas SET IdSucursal = P_Idsucursal, Fecha = DATE(P_FechaInicial), IdBanco = P_Idbanco, FechaDeposito = P_Fechadep, TipoFicha = P_Tipoficha,
		Importe = P_Importe, Referencia = P_Refere, ImporteC = IFNULL(P_Importec, 0), ModificadoPor = P_Usuario
	WHERE Id = P_Idficha;
END;;

CREATE PROCEDURE Cajas_Aplicavaucher(IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_Idbanco INT UNSIGNED, IN P_Fechadep DATETIME, IN P_Tipoficha VARCHAR(20), IN P_Importe DECIMAL(18,2), IN P_Refere VARCHAR(60), IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO Vouchers (IdSucursal, Fecha, IdBanco, FechaDeposito, TipoFicha, Importe, Referencia, ModificadoPor)
	VALUES (P_Idsucursal, DATE(P_FechaInicial), P_Idbanco, P_Fechadep, P_Tipoficha, P_Importe, P_Refere, P_Usuario);
END;;

CREATE PROCEDURE Cajas_Modivaucher(IN P_Idficha INT UNSIGNED, IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_Idbanco INT UNSIGNED, IN P_Fechadep DATETIME, IN P_Tipoficha VARCHAR(20), IN P_Importe DECIMAL(18,2), IN P_Refere VARCHAR(60), IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE Vouchers SET IdSucursal = P_Idsucursal, Fecha = DATE(P_FechaInicial), IdBanco = P_Idbanco, FechaDeposito = P_Fechadep, TipoFicha = P_Tipoficha,
		Importe = P_Importe, Referencia = P_Refere, ModificadoPor = P_Usuario
	WHERE Id = P_Idficha;
END;;

-- The three Baja commands delete the row; an unknown id fails.
CREATE PROCEDURE Cajas_Bajafichasporid(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DELETE FROM Fichas WHERE Id = P_Id;
	IF ROW_COUNT() = 0 THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La ficha no existe.';
	END IF;
END;;

CREATE PROCEDURE Cajas_Bajavauchersporid(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DELETE FROM Vouchers WHERE Id = P_Id;
	IF ROW_COUNT() = 0 THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El voucher no existe.';
	END IF;
END;;

CREATE PROCEDURE Cajas_Bajapartidaporid(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DELETE FROM PartidasCorte WHERE Id = P_Id;
	IF ROW_COUNT() = 0 THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La partida no existe.';
	END IF;
END;;

CREATE PROCEDURE Cajas_Aplicapartida(IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_refere VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO PartidasCorte (IdSucursal, Fecha, Referencia, Concepto, Importe, TipoAsiento, ModificadoPor)
	VALUES (P_Idsucursal, DATE(P_FechaInicial), P_refere, P_Concepto, P_Importe, P_Tipoasiento, P_Usuario);
END;;

CREATE PROCEDURE Cajas_modpartida(IN P_Idpartida INT UNSIGNED, IN P_Idsucursal INT UNSIGNED, IN P_FechaInicial DATETIME, IN P_refere VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE PartidasCorte SET IdSucursal = P_Idsucursal, Fecha = DATE(P_FechaInicial), Referencia = P_refere, Concepto = P_Concepto,
		Importe = P_Importe, TipoAsiento = P_Tipoasiento, ModificadoPor = P_Usuario
	WHERE Id = P_Idpartida;
END;;

-- Changes a payment's method and bank; fails for an unknown or cancelled payment or an unknown method.
CREATE PROCEDURE Cajas_modificartipopago(IN P_Id INT UNSIGNED, IN P_Idmetodopago INT UNSIGNED, IN P_Idbanco INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM MetodosPago WHERE Id = P_Idmetodopago) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El método de pago no existe.';
	END IF;
	UPDATE Pagos SET IdMetodoPago = P_Idmetodopago, IdBanco = IFNULL(P_Idbanco, 0), ModificadoPor = P_Usuario WHERE Id = P_Id AND CveStatus <> 'CAN';
	IF ROW_COUNT() = 0 THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El pago no existe o está cancelado.';
	END IF;
END;;

-- Accounts of a credit request and/or whose name contains P_Nombre (empty: any).
CREATE PROCEDURE Cajas_Obtenercuentascontables(IN P_Solicitud VARCHAR(30), IN P_Nombre VARCHAR(150))
BEGIN
	SELECT Id, Cuenta, Nombre, Solicitud FROM CuentasContables
	WHERE (IFNULL(P_Solicitud, '') = '' OR Solicitud = P_Solicitud) AND (IFNULL(P_Nombre, '') = '' OR Nombre LIKE CONCAT('%', P_Nombre, '%'))
	ORDER BY Cuenta;
END;;

-- Supplier egress entries: the account arrives as P_Cuenta when added and as P_Refere when edited (both xrefere).
CREATE PROCEDURE Cajas_AplicapartidaProveedores(IN P_Fecha DATETIME, IN P_Cuenta VARCHAR(60), IN P_Referencia VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_cuentaclave VARCHAR(60), IN P_referenciaclave VARCHAR(60), IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO PartidasProveedores (Fecha, Cuenta, Referencia, Concepto, Importe, TipoAsiento, CuentaClave, ReferenciaClave, ModificadoPor)
	VALUES (DATE(P_Fecha), P_Cuenta, P_Referencia, P_Concepto, P_Importe, P_Tipoasiento, P_cuentaclave, P_referenciaclave, P_Usuario);
END;;

CREATE PROCEDURE Cajas_modpartidaProveedores(IN P_Idpartida INT UNSIGNED, IN P_Refere VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_Usuario INT UNSIGNED, IN P_cuentaclave VARCHAR(60), IN P_referenciaclave VARCHAR(60))
BEGIN
	UPDATE PartidasProveedores SET Cuenta = P_Refere, Concepto = P_Concepto, Importe = P_Importe, TipoAsiento = P_Tipoasiento,
		CuentaClave = P_cuentaclave, ReferenciaClave = P_referenciaclave, ModificadoPor = P_Usuario
	WHERE Id = P_Idpartida;
END;;

CREATE PROCEDURE Cajas_BajapartidaporidProveedores(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DELETE FROM PartidasProveedores WHERE Id = P_Id;
	SELECT ROW_COUNT() AS Eliminadas;
END;;

CREATE PROCEDURE Cajas_AplicapartidaProveedoresnc(IN P_Cuenta VARCHAR(60), IN P_Referencia VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_idcomprobante INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	INSERT INTO PartidasProveedoresNC (IdComprobante, Cuenta, Referencia, Concepto, Importe, TipoAsiento, ModificadoPor)
	VALUES (P_idcomprobante, P_Cuenta, P_Referencia, P_Concepto, P_Importe, P_Tipoasiento, P_Usuario);
END;;

CREATE PROCEDURE Cajas_modpartidaProveedoresnc(IN P_Idpartida INT UNSIGNED, IN P_Refere VARCHAR(60), IN P_Concepto VARCHAR(200), IN P_Importe DECIMAL(18,2), IN P_Tipoasiento VARCHAR(10), IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE PartidasProveedoresNC SET Cuenta = P_Refere, Concepto = P_Concepto, Importe = P_Importe, TipoAsiento = P_Tipoasiento, ModificadoPor = P_Usuario
	WHERE Id = P_Idpartida;
END;;

CREATE PROCEDURE Cajas_BajapartidaporidProveedoresnc(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DELETE FROM PartidasProveedoresNC WHERE Id = P_Id;
	SELECT ROW_COUNT() AS Eliminadas;
END;;

DELIMITER ;
