DELIMITER ;;

CREATE PROCEDURE Direcciones_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Direcciones WHERE Id = P_Id;
END;;

DELIMITER ;
DELIMITER ;;

-- A captured address as a place, with the description it was last given as a place of a razón social.
CREATE PROCEDURE Direcciones_ObtenerLugar(IN P_Id INT UNSIGNED)
BEGIN
	SELECT d.*, (SELECT rd.Descripcion FROM RazonesSocialesDirecciones rd WHERE rd.IdDireccion = d.Id ORDER BY rd.IdRazonSocial DESC LIMIT 1) AS Descripcion
	FROM Direcciones d WHERE d.Id = P_Id;
END;;

-- The issuing (branch) address used for stamping; the caller sets its description.
CREATE PROCEDURE Direcciones_ObtenerFacturacion(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Direcciones WHERE Id = P_Id;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when absent).
CREATE PROCEDURE Direcciones_Guardar(INOUT P_Id INT UNSIGNED, IN P_Calle VARCHAR(150), IN P_NumeroExterior VARCHAR(20), IN P_NumeroInterior VARCHAR(20), IN P_Colonia VARCHAR(100), IN P_Municipio VARCHAR(100), IN P_Estado VARCHAR(100), IN P_CodigoPostal VARCHAR(10), IN P_Pais VARCHAR(60), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Direcciones (Calle, NumeroExterior, NumeroInterior, Colonia, Municipio, Estado, CodigoPostal, Pais, ModificadoPor)
		VALUES (P_Calle, P_NumeroExterior, P_NumeroInterior, P_Colonia, P_Municipio, P_Estado, P_CodigoPostal, P_Pais, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Direcciones WHERE Id = P_Id) THEN
		UPDATE Direcciones SET Calle = P_Calle, NumeroExterior = P_NumeroExterior, NumeroInterior = P_NumeroInterior, Colonia = P_Colonia,
			Municipio = P_Municipio, Estado = P_Estado, CodigoPostal = P_CodigoPostal, Pais = P_Pais, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- The tax regime with that SAT key; every regime with 0.
CREATE PROCEDURE Direcciones_ObtenerRegimenesPorId(IN P_Id INT)
BEGIN
	SELECT Id, Descripcion FROM RegimenesFiscales WHERE IFNULL(P_Id, 0) = 0 OR Id = P_Id ORDER BY Id;
END;;

DELIMITER ;
