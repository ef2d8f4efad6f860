DELIMITER ;;

CREATE PROCEDURE ComprobantesDeta_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM ComprobantesDeta WHERE Id = P_Id;
END;;

CREATE PROCEDURE ComprobantesDeta_ObtenerPorComprobante(IN P_IdComprobante INT UNSIGNED)
BEGIN
	SELECT * FROM ComprobantesDeta WHERE IdComprobante = P_IdComprobante ORDER BY Id;
END;;

-- P_Id 0 inserts a line of an existing comprobante and returns its id; otherwise updates that row (0 back when absent).
CREATE PROCEDURE ComprobantesDeta_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdComprobante INT UNSIGNED, IN P_IdArticulo INT UNSIGNED, IN P_Cantidad DECIMAL(18,4), IN P_Iva DECIMAL(18,2), IN P_Importe DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Comprobantes WHERE Id = P_IdComprobante) THEN
		SET P_Id = 0;
	ELSEIF P_Id = 0 THEN
		INSERT INTO ComprobantesDeta (IdComprobante, IdArticulo, Cantidad, IVA, ImporteTotal, ModificadoPor)
		VALUES (P_IdComprobante, P_IdArticulo, P_Cantidad, P_Iva, P_Importe, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM ComprobantesDeta WHERE Id = P_Id) THEN
		UPDATE ComprobantesDeta SET IdComprobante = P_IdComprobante, IdArticulo = P_IdArticulo, Cantidad = P_Cantidad, IVA = P_Iva,
			ImporteTotal = P_Importe, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

DELIMITER ;
DELIMITER ;;

CREATE PROCEDURE ComprobantesDeta_ObtenerPorArticulo(IN P_IdComprobante INT UNSIGNED, IN P_IdArticulo INT UNSIGNED)
BEGIN
	SELECT * FROM ComprobantesDeta WHERE IdComprobante = P_IdComprobante AND IdArticulo = P_IdArticulo ORDER BY Id LIMIT 1;
END;;

-- The Eliminar procedures return the rows deleted in P_RowCount.
CREATE PROCEDURE ComprobantesDeta_EliminarPorId(IN P_Id INT UNSIGNED, INOUT P_RowCount INT)
BEGIN
	DELETE FROM ComprobantesDeta WHERE Id = P_Id;
	SET P_RowCount = ROW_COUNT();
END;;

CREATE PROCEDURE ComprobantesDeta_EliminarPorArticulo(IN P_IdComprobante INT UNSIGNED, IN P_IdArticulo INT UNSIGNED, INOUT P_RowCount INT)
BEGIN
	DELETE FROM ComprobantesDeta WHERE IdComprobante = P_IdComprobante AND IdArticulo = P_IdArticulo;
	SET P_RowCount = ROW_COUNT();
END;;

CREATE PROCEDURE ComprobantesDeta_EliminarPorComprobante(IN P_IdComprobante INT UNSIGNED, INOUT P_RowCount INT)
BEGIN
	DELETE FROM ComprobantesDeta WHERE IdComprobante = P_IdComprobante;
	SET P_RowCount = ROW_COUNT();
END;;

DELIMITER ;
