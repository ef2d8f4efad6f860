DELIMITER ;;

CREATE PROCEDURE SaldosAFavor_ObtenerPorId(IN P_Id INT UNSIGNED)
BEGIN
	SELECT * FROM SaldosAFavor WHERE Id = P_Id;
END;;

-- Balances with a status (NUE: with balance left, COM: used up, CAN: cancelled); P_Pagina 0 returns all rows.
CREATE PROCEDURE SaldosAFavor_Obtener(IN P_CveStatus VARCHAR(3), IN P_Pagina INT UNSIGNED, IN P_Registros INT UNSIGNED)
BEGIN
	DECLARE v_inicio BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 0, (P_Pagina - 1) * P_Registros);
	DECLARE v_registros BIGINT UNSIGNED DEFAULT IF(P_Pagina = 0, 18446744073709551615, P_Registros);
	SELECT * FROM SaldosAFavor WHERE CveStatus = P_CveStatus ORDER BY Id LIMIT v_registros OFFSET v_inicio;
END;;

CREATE PROCEDURE SaldosAFavor_ObtenerPorCliente(IN P_IdCliente INT UNSIGNED)
BEGIN
	SELECT * FROM SaldosAFavor WHERE IdCliente = P_IdCliente ORDER BY Id;
END;;

-- The client's balances whose refund is authorized and not paid out yet.
CREATE PROCEDURE SaldosAFavor_ObtenerParaDevolucion(IN P_IdCliente INT UNSIGNED)
BEGIN
	SELECT * FROM SaldosAFavor WHERE IdCliente = P_IdCliente AND CveDevolver = 'S' AND CveStatus = 'NUE' ORDER BY Id;
END;;

-- P_Id 0 inserts a balance of the client (Saldo = Importe, NUE) and returns its id; otherwise updates that row, its
-- Saldo moving with the Importe. 0 back when the row or the client does not exist or the Importe is not positive.
CREATE PROCEDURE SaldosAFavor_Guardar(INOUT P_Id INT UNSIGNED, IN P_CveOrigen VARCHAR(3), IN P_IdOrigen INT UNSIGNED, IN P_IdCliente INT UNSIGNED, IN P_Importe DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	IF IFNULL(P_Importe, 0) <= 0 OR NOT EXISTS (SELECT 1 FROM Clientes WHERE Id = P_IdCliente) THEN
		SET P_Id = 0;
	ELSEIF P_Id = 0 THEN
		INSERT INTO SaldosAFavor (CveOrigen, IdOrigen, IdCliente, Importe, Saldo, CveStatus, ModificadoPor)
		VALUES (P_CveOrigen, P_IdOrigen, P_IdCliente, P_Importe, P_Importe, 'NUE', P_Usuario);
		SET P_Id = LAST_INSERT_ID();
	ELSEIF EXISTS (SELECT 1 FROM SaldosAFavor WHERE Id = P_Id) THEN
		UPDATE SaldosAFavor SET CveOrigen = P_CveOrigen, IdOrigen = P_IdOrigen, IdCliente = P_IdCliente, Saldo = Saldo + P_Importe - Importe,
			Importe = P_Importe, ModificadoPor = P_Usuario
		WHERE Id = P_Id;
	ELSE
		SET P_Id = 0;
	END IF;
END;;

-- Fails when the balance does not exist or is already cancelled.
CREATE PROCEDURE SaldosAFavor_Cancelar(IN P_IdSaldo INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM SaldosAFavor WHERE Id = P_IdSaldo AND CveStatus <> 'CAN') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El saldo a favor no existe o ya está cancelado.';
	END IF;
	UPDATE SaldosAFavor SET CveStatus = 'CAN', ModificadoPor = P_Usuario WHERE Id = P_IdSaldo;
END;;

-- Consumes from the balance the amount of the payment that was collected with it (Pagos_Pagar with P_IdSaldo);
-- fails when the balance is not available or does not cover that amount.
CREATE PROCEDURE SaldosAFavor_Aplicar(IN P_IdSaldo INT UNSIGNED, IN P_IdPago INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	DECLARE v_importe DECIMAL(18,2) DEFAULT (SELECT Importe FROM Pagos WHERE Id = P_IdPago AND IdSaldoAFavor = P_IdSaldo AND IdMovimiento <> 0);
	IF v_importe IS NULL OR NOT EXISTS (SELECT 1 FROM SaldosAFavor WHERE Id = P_IdSaldo AND CveStatus = 'NUE' AND Saldo >= v_importe) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El saldo a favor no cubre el pago cobrado con él.';
	END IF;
	UPDATE SaldosAFavor SET CveStatus = IF(Saldo = v_importe, 'COM', 'NUE'), Saldo = Saldo - v_importe, ModificadoPor = P_Usuario WHERE Id = P_IdSaldo;
END;;

-- Authorizes refunding P_Saldo (more than 0, at most what is left) of an available balance.
CREATE PROCEDURE SaldosAFavor_Autorizar(IN P_IdSaldo INT UNSIGNED, IN P_Saldo DECIMAL(18,2), IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM SaldosAFavor WHERE Id = P_IdSaldo AND CveStatus = 'NUE' AND P_Saldo > 0 AND P_Saldo <= Saldo) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El saldo a favor no está disponible por ese importe.';
	END IF;
	UPDATE SaldosAFavor SET CveDevolver = 'S', ImporteDevolucion = P_Saldo, ModificadoPor = P_Usuario WHERE Id = P_IdSaldo;
END;;

-- Pays the authorized refund out of an open cash movement: the balance drops by it and the refund is recorded.
CREATE PROCEDURE SaldosAFavor_Devolver(IN P_IdSaldo INT UNSIGNED, IN P_IdMovimientoCaja INT UNSIGNED, IN P_Usuario INT UNSIGNED)
BEGIN
	IF NOT EXISTS (SELECT 1 FROM SaldosAFavor WHERE Id = P_IdSaldo AND CveStatus = 'NUE' AND CveDevolver = 'S' AND ImporteDevolucion <= Saldo) THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El saldo a favor no tiene una devolución autorizada.';
	END IF;
	IF NOT EXISTS (SELECT 1 FROM MovimientosCaja WHERE Id = P_IdMovimientoCaja AND CveStatus = 'ABI') THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El movimiento de caja no está abierto.';
	END IF;
	UPDATE SaldosAFavor SET CveStatus = IF(Saldo = ImporteDevolucion, 'COM', 'NUE'), Saldo = Saldo - ImporteDevolucion, CveDevolver = 'N',
		IdMovimientoDevolucion = P_IdMovimientoCaja, FechaDevolucion = NOW(), ModificadoPor = P_Usuario
	WHERE Id = P_IdSaldo;
END;;

DELIMITER ;

DELIMITER ;;

-- Comprobantes: the (newest) balance an origin created.
CREATE PROCEDURE SaldosAFavor_ObtenerPorOrigen(IN P_CveOrigen VARCHAR(3), IN P_IdOrigen INT UNSIGNED)
BEGIN
	SELECT * FROM SaldosAFavor WHERE CveOrigen = P_CveOrigen AND IdOrigen = P_IdOrigen ORDER BY Id DESC LIMIT 1;
END;;

DELIMITER ;
