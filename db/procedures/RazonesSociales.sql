DELIMITER ;;

CREATE PROCEDURE RazonesSociales_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM RazonesSociales WHERE Id = P_Id;
END;;

-- The razones sociales with that RFC, the newest first.
CREATE PROCEDURE RazonesSociales_ObtenerPorRFC(IN P_RFC VARCHAR(13))
BEGIN
	SELECT * FROM RazonesSociales WHERE RFC = P_RFC ORDER BY Id DESC;
END;;

CREATE PROCEDURE RazonesSociales_EsGenerico(IN P_RFC VARCHAR(13))
BEGIN
	SELECT EXISTS (SELECT 1 FROM RFCsGenericos WHERE RFC = TRIM(P_RFC));
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (a regime 0 keeps the stored one), 0 back when
-- absent. 0 back as well without an RFC or a name.
CREATE PROCEDURE RazonesSociales_Guardar(INOUT P_Id INT UNSIGNED, IN P_RFC VARCHAR(13), IN P_Nombre VARCHAR(250), IN P_RegimenFiscal INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF IFNULL(TRIM(P_RFC), '') = '' OR IFNULL(TRIM(P_Nombre), '') = '' THEN
		SET P_Id = 0;
	ELSEIF P_Id = 0 THEN
		INSERT INTO RazonesSociales (RFC, Nombre, RegimenFiscal, ModificadoPor) VALUES (TRIM(P_RFC), TRIM(P_Nombre), IFNULL(P_RegimenFiscal, 0), P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM RazonesSociales WHERE Id = P_Id) THEN
		UPDATE RazonesSociales SET RFC = TRIM(P_RFC), Nombre = TRIM(P_Nombre), RegimenFiscal = IF(IFNULL(P_RegimenFiscal, 0) = 0, RegimenFiscal, P_RegimenFiscal),
			ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Makes the address a place of the razón social, with its description (kept when none comes).
CREATE PROCEDURE RazonesSociales_AsignarDireccion(IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED, IN P_Descripcion VARCHAR(150))
BEGIN
	INSERT INTO RazonesSocialesDirecciones (IdRazonSocial, IdDireccion, Descripcion) VALUES (P_IdRazonSocial, P_IdDireccion, P_Descripcion)
	ON DUPLICATE KEY UPDATE Descripcion = IFNULL(P_Descripcion, Descripcion);
END;;

-- The razón social's place for that address: the address with its description; no row when it is not one of its places.
CREATE PROCEDURE RazonesSociales_ObtenerLugar(IN P_IdRazonSocial INT UNSIGNED, IN P_IdDireccion INT UNSIGNED)
BEGIN
	SELECT d.*, rd.Descripcion FROM RazonesSocialesDirecciones rd JOIN Direcciones d ON d.Id = rd.IdDireccion
	WHERE rd.IdRazonSocial = P_IdRazonSocial AND rd.IdDireccion = P_IdDireccion;
END;;

DELIMITER ;
