DELIMITER ;;

-- The account statement of a credit request (its newest credit): the instalments (MEN, PPD, PUE, CRE) of its sale that
-- are not cancelled, what of them is collected at the till and what is overdue (not collected, due before today).
-- It writes the request's second-credit order: what is collected is approved again as a new credit while nothing is
-- overdue, else 0 (no order to offer). Refused when the request has no credit with a sale.
CREATE PROCEDURE Webservicesconsulta_estadodecuentaparasegundoscreditos(IN P_solicitud VARCHAR(40))
BEGIN
	DECLARE v_credito, v_cliente, v_venta INT UNSIGNED;
	DECLARE v_total, v_pagado, v_vencido DECIMAL(18,2);
	SELECT cr.Id, v.IdCliente, v.Id, IFNULL(SUM(p.Importe), 0), IFNULL(SUM(IF(p.IdMovimiento <> 0, p.Importe, 0)), 0),
		IFNULL(SUM(IF(p.IdMovimiento = 0 AND p.FechaProgramada < CURDATE(), p.Importe, 0)), 0)
	INTO v_credito, v_cliente, v_venta, v_total, v_pagado, v_vencido
	FROM CreditoRealClientes cr JOIN Ventas v ON v.Id = cr.IdVenta
		LEFT JOIN Pagos p ON p.IdVenta = v.Id AND p.CveStatus <> 'CAN' AND p.CveTipo IN ('MEN', 'PPD', 'PUE', 'CRE')
	WHERE cr.Id = (SELECT MAX(Id) FROM CreditoRealClientes WHERE Solicitud = P_solicitud)
	GROUP BY cr.Id, v.IdCliente, v.Id;
	IF v_credito IS NULL THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'La solicitud de crédito no existe o no tiene venta.';
	END IF;
	INSERT INTO OrdenesNuevoCredito (Solicitud, IdCreditoCliente, IdCliente, IdVenta, ImporteCredito, ImportePagado, ImporteVencido, Importe, Fecha)
	VALUES (P_solicitud, v_credito, v_cliente, v_venta, v_total, v_pagado, v_vencido, IF(v_vencido = 0, v_pagado, 0), NOW())
	ON DUPLICATE KEY UPDATE IdCreditoCliente = v_credito, IdCliente = v_cliente, IdVenta = v_venta, ImporteCredito = v_total, ImportePagado = v_pagado,
		ImporteVencido = v_vencido, Importe = IF(v_vencido = 0, v_pagado, 0), Fecha = NOW();
END;;

DELIMITER ;
