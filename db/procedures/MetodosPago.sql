DELIMITER ;;

CREATE PROCEDURE MetodosPago_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM MetodosPago WHERE Id = P_Id;
END;;

-- Methods with a status; P_Pagina 0 returns all rows.
CREATE PROCEDURE MetodosPago_Obtener(IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM MetodosPago WHERE CveStatus = P_CveStatus ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- The methods allowed for a form of credit.
CREATE PROCEDURE MetodosPago_ObtenerPorFomaCredito(IN P_IdFormaCredito INT UNSIGNED, IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT m.* FROM MetodosPago m JOIN FormasCreditoMetodosPago f ON f.IdMetodoPago = m.Id
	WHERE f.IdFormaCredito = P_IdFormaCredito AND m.CveStatus = P_CveStatus ORDER BY m.Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts and returns the new id; otherwise updates that row (0 back when it does not exist).
CREATE PROCEDURE MetodosPago_Guardar(INOUT P_Id INT UNSIGNED, IN P_Nombre VARCHAR(100), IN P_CveGeneraSaldo VARCHAR(3), IN P_CveAplicaSaldo VARCHAR(3), IN P_CveCheque VARCHAR(3), IN P_CveComision VARCHAR(3), IN P_CveCredito VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO MetodosPago (Nombre, CveGeneraSaldo, CveAplicaSaldo, CveCheque, CveComision, CveCredito, CveStatus, ModificadoPor)
		VALUES (P_Nombre, P_CveGeneraSaldo, P_CveAplicaSaldo, P_CveCheque, P_CveComision, P_CveCredito, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM MetodosPago WHERE Id = P_Id) THEN
		UPDATE MetodosPago SET Nombre = P_Nombre, CveGeneraSaldo = P_CveGeneraSaldo, CveAplicaSaldo = P_CveAplicaSaldo, CveCheque = P_CveCheque,
			CveComision = P_CveComision, CveCredito = P_CveCredito, CveStatus = P_CveStatus, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

CREATE PROCEDURE MetodosPago_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE MetodosPago SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id;
END;;

DELIMITER ;
