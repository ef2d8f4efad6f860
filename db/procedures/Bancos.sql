DELIMITER ;;

CREATE PROCEDURE Bancos_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Bancos WHERE Id = P_Id;
END;;

-- Banks with a status; P_Pagina 0 returns all rows.
CREATE PROCEDURE Bancos_Obtener(IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM Bancos WHERE CveStatus = P_CveStatus ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE Bancos_Guardar(INOUT P_Id INT UNSIGNED, IN P_Nombre VARCHAR(100), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO Bancos (Nombre, CveStatus, ModificadoPor) VALUES (P_Nombre, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM Bancos WHERE Id = P_Id) THEN
		UPDATE Bancos SET Nombre = P_Nombre, CveStatus = P_CveStatus, ModificadoPor = P_Usuario WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Fails when the bank does not exist.
CREATE PROCEDURE Bancos_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Bancos WHERE Id = P_Id) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El banco no existe.';
	END IF;
	UPDATE Bancos SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

DELIMITER ;
