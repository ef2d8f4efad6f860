-- Catalogue rows that the code names by id or constant.

-- The administrator holds every permission (Privilegios.PERMISO_*).
INSERT INTO Empleados (Id, Nombre) VALUES (1, 'ADMINISTRADOR');
INSERT INTO EmpleadosPermisos (IdEmpleado, CvePermiso) VALUES
	(1, 'AUDITORIA_GENERAR_SALDOAFAVOR'), (1, 'CAJA_ABRIR'), (1, 'CAJA_ALTAFICHA'), (1, 'CAJA_APLICAR_PAGOS'),
	(1, 'CAJA_CANCELAR_PAGOS'), (1, 'CAJA_CANCELAR_PAGOS_APLICADOS'), (1, 'CAJA_CONTRARECIBO_ULTRACREDITOS'),
	(1, 'CAJA_CORREGIR_PAGOS'), (1, 'CAJA_FACTURAR_COMISIONES'), (1, 'CAJA_GENERAR_NOTAS_CREDITO'),
	(1, 'CAJA_MODIFICACIONMETODOSPAGO'), (1, 'CAJA_REALIZARCORTE'), (1, 'COBRANZA_AJUSTAR_IMPORTE_PAGOS'),
	(1, 'COBRANZA_CARGO_PAGOS_CREDITOS'), (1, 'COBRANZA_CONSULTA_PAGOS_CREDITOS'), (1, 'COBRANZA_ELIMINAR_COMISION');

-- Payment methods 1 (cash), 5 (Ultracrédito), 11 (credit balance) and 26 (remainder of a dación).
INSERT INTO MetodosPago (Id, Nombre, Clave, ClaveSAT, CveGeneraSaldo, CveAplicaSaldo, CveCheque, CveComision, CveCredito, CveStatus, ModificadoPor) VALUES
	(1, 'EFECTIVO', '01', '01', 'N', 'N', 'N', 'N', 'N', 'ACT', 1),
	(5, 'ULTRACREDITO', '99', '99', 'N', 'N', 'N', 'N', 'S', 'ACT', 1),
	(11, 'SALDO A FAVOR', '17', '17', 'N', 'S', 'N', 'N', 'N', 'ACT', 1),
	(26, 'DACION EN PAGO', '12', '12', 'N', 'N', 'N', 'N', 'N', 'ACT', 1);

-- Forms of credit 3 (cash sale), 18 and 19 (Ultracrédito).
INSERT INTO FormasCredito (Id, Nombre) VALUES (3, 'CONTADO'), (18, 'ULTRACREDITO'), (19, 'ULTRACREDITO PARCIAL');
INSERT INTO FormasCreditoMetodosPago (IdFormaCredito, IdMetodoPago) VALUES (3, 1), (3, 11), (18, 5), (19, 5);

-- Branch 95 prints tickets instead of invoices; its region carries the IVA rate.
INSERT INTO Regiones (Id, Nombre, IVA) VALUES (1, 'CENTRO', 0.16);
INSERT INTO Direcciones (Id, Calle, NumeroExterior, Colonia, Municipio, Estado, CodigoPostal, Pais) VALUES
	(1, 'AV. JUAREZ', '100', 'CENTRO', 'GUADALAJARA', 'JALISCO', '44100', 'MEXICO');
INSERT INTO Sucursales (Id, Nombre, IdRegion, IdDireccion) VALUES (95, 'SUCURSAL TICKETS', 1, 1);

-- Client 1 (BMCajas.PUBLICO_GENERAL) and policy 1 (Globales.PoliticaFacturacionComisiones: cash, no term).
INSERT INTO Clientes (Id, Nombre) VALUES (1, 'PUBLICO EN GENERAL');
INSERT INTO PoliticasCredito (Id, Nombre, IdFormaCredito, IdPlazo) VALUES (1, 'CONTADO', 3, 0);

-- Razón social 1 (the general public, on the comprobantes of sales without fiscal data) and the generic RFCs.
INSERT INTO RegimenesFiscales (Id, Descripcion) VALUES (616, 'SIN OBLIGACIONES FISCALES');
INSERT INTO RFCsGenericos (RFC) VALUES ('XAXX010101000'), ('XEXX010101000');
INSERT INTO RazonesSociales (Id, RFC, Nombre, RegimenFiscal) VALUES (1, 'XAXX010101000', 'PUBLICO EN GENERAL', 616);

-- Articles of Globales: 1 Ultracrédito surcharge / monthly payment, 2 third-party commissions.
INSERT INTO Articulos (Id, Nombre) VALUES (1, 'CARGO ADICIONAL ULTRACREDITO'), (2, 'COBRO DE COMISIONES POR CUENTA DE TERCEROS');
