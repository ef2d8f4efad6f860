DELIMITER ;;

-- P_Id 0 inserts a line of an existing sale and returns its id; otherwise updates that row (0 back when absent).
CREATE PROCEDURE VentasDetalle_Guardar(INOUT P_Id INT UNSIGNED, IN P_IdVenta INT UNSIGNED, IN P_IdArticulo INT UNSIGNED, IN P_IdDescuento INT UNSIGNED, IN P_Cantidad INT UNSIGNED, IN P_Cancelados INT UNSIGNED, IN P_PrecioUnitario DECIMAL(18,2), IN P_PrecioPolitica DECIMAL(18,2), IN P_Descuento DECIMAL(18,2), IN P_Impuesto DECIMAL(18,2), IN P_Importe DECIMAL(18,2), IN P_CveOrigenPrecio VARCHAR(3), IN P_CveTipo VARCHAR(3), IN P_CveTipoEngrega VARCHAR(3), IN P_CveStatus VARCHAR(3), IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM Ventas WHERE Id = P_IdVenta) THEN
		SET P_Id = 0;
	ELSEIF P_Id = 0 THEN
		INSERT INTO VentasDetalle (IdVenta, IdArticulo, IdDescuento, Cantidad, Cancelados, PrecioUnitario, PrecioPolitica, Descuento, Impuesto, Importe,
			CveOrigenPrecio, CveTipo, CveTipoEngrega, CveStatus, ModificadoPor)
		VALUES (P_IdVenta, P_IdArticulo, P_IdDescuento, P_Cantidad, P_Cancelados, P_PrecioUnitario, P_PrecioPolitica, P_Descuento, P_Impuesto, P_Importe,
			P_CveOrigenPrecio, P_CveTipo, P_CveTipoEngrega, P_CveStatus, P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM VentasDetalle WHERE Id = P_Id) THEN
		UPDATE VentasDetalle SET IdVenta = P_IdVenta, IdArticulo = P_IdArticulo, IdDescuento = P_IdDescuento, Cantidad = P_Cantidad, Cancelados = P_Cancelados,
			PrecioUnitario = P_PrecioUnitario, PrecioPolitica = P_PrecioPolitica, Descuento = P_Descuento, Impuesto = P_Impuesto, Importe = P_Importe,
			CveOrigenPrecio = P_CveOrigenPrecio, CveTipo = P_CveTipo, CveTipoEngrega = P_CveTipoEngrega, CveStatus = P_CveStatus, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

DELIMITER ;
