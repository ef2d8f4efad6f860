DELIMITER ;;

CREATE PROCEDURE PolizasSeguro_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM PolizasSeguro WHERE Id = P_Id;
END;;

-- The policy of a sale: its live (not cancelled) one, else its newest.
CREATE PROCEDURE PolizasSeguro_ObtenerPorVenta(IN P_IdVenta INT UNSIGNED)
BEGIN
	SELECT * FROM PolizasSeguro WHERE IdVenta = P_IdVenta ORDER BY CveStatus = 'CAN', Id DESC LIMIT 1;
END;;

-- Filters: ids 0 and an empty beneficiary mean "any"; the beneficiary text is looked for in the full name (Nombre
-- SegundoNombre Paterno Materno); status ACT means every policy not cancelled. P_Pagina 0 returns all rows.
CREATE PROCEDURE PolizasSeguro_Obtener(IN P_IdVenta INT UNSIGNED, IN P_IdFactura INT UNSIGNED, IN P_Beneficiario VARCHAR(250), IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM PolizasSeguro
	WHERE (P_IdVenta = 0 OR IdVenta = P_IdVenta) AND (P_IdFactura = 0 OR IdFactura = P_IdFactura)
		AND (IFNULL(P_Beneficiario, '') = '' OR CONCAT_WS(' ', Nombre, SegundoNombre, Paterno, Materno) LIKE CONCAT('%', P_Beneficiario, '%'))
		AND (P_CveStatus = 'ACT' AND CveStatus <> 'CAN' OR CveStatus = P_CveStatus)
	ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

-- P_Id 0 inserts the policy and returns its id; otherwise updates that row (0 back when absent).
CREATE PROCEDURE PolizasSeguro_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdFactura INT UNSIGNED, IN P_Nombre VARCHAR(60), IN P_SegundoNombre VARCHAR(60), IN P_Paterno VARCHAR(60), IN P_Materno VARCHAR(60), IN P_FechaInicial DATETIME, IN P_FechaFinal DATETIME, IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF P_Id = 0 THEN
		INSERT INTO PolizasSeguro (IdVenta, IdFactura, Nombre, SegundoNombre, Paterno, Materno, FechaInicial, FechaFinal, CveStatus, ModificadoPor)
		VALUES (P_IdVenta, P_IdFactura, P_Nombre, P_SegundoNombre, P_Paterno, P_Materno, P_FechaInicial, P_FechaFinal, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM PolizasSeguro WHERE Id = P_Id) THEN
		UPDATE PolizasSeguro SET IdVenta = P_IdVenta, IdFactura = P_IdFactura, Nombre = P_Nombre, SegundoNombre = P_SegundoNombre, Paterno = P_Paterno,
			Materno = P_Materno, FechaInicial = P_FechaInicial, FechaFinal = P_FechaFinal, CveStatus = P_CveStatus, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Cancels a policy that is not cancelled yet (no row hit otherwise).
CREATE PROCEDURE PolizasSeguro_Cancelar(IN P_Id INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	UPDATE PolizasSeguro SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_Id AND CveStatus <> 'CAN';
END;;

DELIMITER ;
