DELIMITER ;;

CREATE PROCEDURE Clientes_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM Clientes WHERE Id = P_Id;
END;;

-- Links a razón social to the client (once).
CREATE PROCEDURE Clientes_AsignarRazonSocial(IN P_IdCliente INT UNSIGNED, IN P_IdRazonSocial INT UNSIGNED)
BEGIN
	INSERT IGNORE INTO ClientesRazonesSociales (IdCliente, IdRazonSocial)
	SELECT c.Id, r.Id FROM Clientes c JOIN RazonesSociales r ON r.Id = P_IdRazonSocial WHERE c.Id = P_IdCliente;
END;;

-- The e-mail and the three phones captured at the till; a blank one keeps the stored value.
CREATE PROCEDURE Clientes_GuardarDesdeCaja(IN P_IdCliente INT UNSIGNED, IN P_Email VARCHAR(150), IN P_T1 VARCHAR(30), IN P_T2 VARCHAR(30), IN P_T3 VARCHAR(30))
BEGIN
	UPDATE Clientes SET Email = IFNULL(NULLIF(TRIM(P_Email), ''), Email), Telefono1 = IFNULL(NULLIF(TRIM(P_T1), ''), Telefono1),
		Telefono2 = IFNULL(NULLIF(TRIM(P_T2), ''), Telefono2), Telefono3 = IFNULL(NULLIF(TRIM(P_T3), ''), Telefono3)
	WHERE Id = P_IdCliente;
END;;

DELIMITER ;
