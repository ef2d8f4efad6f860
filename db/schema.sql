-- Tables of the evlatia database. Enum values are stored as their helper's text key (Cve*).

CREATE TABLE Empleados (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(120) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE EmpleadosPermisos (
	IdEmpleado INT UNSIGNED NOT NULL,
	CvePermiso VARCHAR(60) NOT NULL,
	PRIMARY KEY (IdEmpleado, CvePermiso),
	FOREIGN KEY (IdEmpleado) REFERENCES Empleados (Id)
) ENGINE=InnoDB;

CREATE TABLE MetodosPago (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	Clave VARCHAR(5) NULL,
	ClaveSAT VARCHAR(5) NULL,
	CveGeneraSaldo VARCHAR(3) NOT NULL,
	CveAplicaSaldo VARCHAR(3) NOT NULL,
	CveCheque VARCHAR(3) NOT NULL,
	CveComision VARCHAR(3) NOT NULL,
	CveCredito VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

CREATE TABLE FormasCredito (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE FormasCreditoMetodosPago (
	IdFormaCredito INT UNSIGNED NOT NULL,
	IdMetodoPago INT UNSIGNED NOT NULL,
	PRIMARY KEY (IdFormaCredito, IdMetodoPago),
	FOREIGN KEY (IdFormaCredito) REFERENCES FormasCredito (Id),
	FOREIGN KEY (IdMetodoPago) REFERENCES MetodosPago (Id)
) ENGINE=InnoDB;

CREATE TABLE Regiones (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	IVA DECIMAL(5,4) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE Direcciones (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Calle VARCHAR(150) NULL,
	NumeroExterior VARCHAR(20) NULL,
	NumeroInterior VARCHAR(20) NULL,
	Colonia VARCHAR(100) NULL,
	Municipio VARCHAR(100) NULL,
	Estado VARCHAR(100) NULL,
	CodigoPostal VARCHAR(10) NULL,
	Pais VARCHAR(60) NULL,
	ModificadoPor INT UNSIGNED NULL
) ENGINE=InnoDB;

CREATE TABLE Sucursales (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	IdRegion INT UNSIGNED NOT NULL,
	IdDireccion INT UNSIGNED NOT NULL
) ENGINE=InnoDB;

-- A caja's Serie is its invoice (Factura) series; CajasSeries holds the series of the other types.
CREATE TABLE Cajas (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdSucursal INT UNSIGNED NOT NULL,
	Serie VARCHAR(10) NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

CREATE TABLE CajasSeries (
	IdCaja INT UNSIGNED NOT NULL,
	CveTipo VARCHAR(3) NOT NULL,
	Serie VARCHAR(10) NOT NULL,
	PRIMARY KEY (IdCaja, CveTipo)
) ENGINE=InnoDB;

-- Cash sessions; CveStatus ABI (open) or CER (closed).
CREATE TABLE MovimientosCaja (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdCaja INT UNSIGNED NOT NULL,
	IdSucursal INT UNSIGNED NOT NULL,
	IdUsuario INT UNSIGNED NOT NULL,
	FechaApertura DATETIME NOT NULL,
	FechaCierre DATETIME NULL,
	ValidadoPor INT UNSIGNED NULL,
	FechaValidacion DATETIME NULL,
	CveStatus VARCHAR(3) NOT NULL
) ENGINE=InnoDB;

CREATE TABLE Bancos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

CREATE TABLE Cheques (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdPago INT UNSIGNED NOT NULL,
	IdBanco INT UNSIGNED NOT NULL,
	Fecha DATETIME NULL,
	Folio VARCHAR(40) NULL,
	Spei VARCHAR(60) NULL,
	Cuenta VARCHAR(40) NULL,
	IdBancoDestino INT UNSIGNED NULL,
	CuentaDestino VARCHAR(40) NULL,
	Sello TEXT NULL,
	NumeroCertificado VARCHAR(40) NULL,
	CadenaCDA TEXT NULL,
	CveStatus VARCHAR(3) NOT NULL DEFAULT 'NUE',
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Payments (instalments) of a sale.
CREATE TABLE Pagos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdVenta INT UNSIGNED NOT NULL,
	IdComprobante INT UNSIGNED NOT NULL DEFAULT 0,
	IdMetodoPago INT UNSIGNED NOT NULL DEFAULT 0,
	IdSaldoAFavor INT UNSIGNED NOT NULL DEFAULT 0,
	IdMovimiento INT UNSIGNED NOT NULL DEFAULT 0,
	IdBanco INT UNSIGNED NOT NULL DEFAULT 0,
	Importe DECIMAL(18,2) NOT NULL,
	FechaProgramada DATETIME NULL,
	FechaPago DATETIME NULL,
	CveTipo VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	Observaciones VARCHAR(500) NULL,
	SerieOriginal VARCHAR(10) NULL,
	FolioOriginal INT UNSIGNED NULL,
	CveStatusOriginal VARCHAR(3) NULL,
	IdPagoWeb INT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Cash cut, deposit slips, vouchers and ledger entries. Flags are CHAR(1) '0'/'1' so that the
-- callers, which compare them as text with "1", read them as such.

-- The daily cut of a branch: CveStatus '1' once made (with the day's total), Autorizado '1' once authorized.
CREATE TABLE Cortes (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdSucursal INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	Importe DECIMAL(18,2) NOT NULL DEFAULT 0,
	CveStatus CHAR(1) NOT NULL DEFAULT '0',
	Autorizado CHAR(1) NOT NULL DEFAULT '0',
	RealizadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	FechaRealizado DATETIME NULL,
	AutorizadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	FechaAutorizado DATETIME NULL,
	UNIQUE KEY (IdSucursal, Fecha)
) ENGINE=InnoDB;

-- The payments taken at the till that a cut counts: not cancelled, with their cash movement's branch and day.
CREATE VIEW PagosCorte AS
	SELECT p.Id, p.IdVenta, p.IdMetodoPago, p.IdBanco, p.IdMovimiento, m.IdCaja, m.IdSucursal, p.Importe, p.FechaPago,
		DATE(p.FechaPago) AS Fecha, p.CveTipo, p.CveStatus
	FROM Pagos p JOIN MovimientosCaja m ON m.Id = p.IdMovimiento
	WHERE p.IdMovimiento <> 0 AND p.CveStatus <> 'CAN';

-- Bank deposit slips (fichas) of a branch's cut date; ImporteC is the second amount (Importec).
CREATE TABLE Fichas (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdSucursal INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	IdBanco INT UNSIGNED NOT NULL,
	FechaDeposito DATETIME NULL,
	TipoFicha VARCHAR(20) NULL,
	Importe DECIMAL(18,2) NOT NULL,
	Referencia VARCHAR(60) NULL,
	ImporteC DECIMAL(18,2) NOT NULL DEFAULT 0,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdSucursal, Fecha)
) ENGINE=InnoDB;

-- Card vouchers of a branch's cut date.
CREATE TABLE Vouchers (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdSucursal INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	IdBanco INT UNSIGNED NOT NULL,
	FechaDeposito DATETIME NULL,
	TipoFicha VARCHAR(20) NULL,
	Importe DECIMAL(18,2) NOT NULL,
	Referencia VARCHAR(60) NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdSucursal, Fecha)
) ENGINE=InnoDB;

-- Ledger entries (partidas) of the cut's accounting policy; Generada '1' once the policy was generated with them.
CREATE TABLE PartidasCorte (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdSucursal INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	Referencia VARCHAR(60) NULL,
	Concepto VARCHAR(200) NULL,
	Importe DECIMAL(18,2) NOT NULL,
	TipoAsiento VARCHAR(10) NULL,
	Generada CHAR(1) NOT NULL DEFAULT '0',
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdSucursal, Fecha)
) ENGINE=InnoDB;

-- Supplier egress ledger entries, grouped in a policy by date, account key and reference key.
CREATE TABLE PartidasProveedores (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Fecha DATETIME NOT NULL,
	Cuenta VARCHAR(60) NULL,
	Referencia VARCHAR(60) NULL,
	Concepto VARCHAR(200) NULL,
	Importe DECIMAL(18,2) NOT NULL,
	TipoAsiento VARCHAR(10) NULL,
	CuentaClave VARCHAR(60) NOT NULL,
	ReferenciaClave VARCHAR(60) NOT NULL,
	Autorizado CHAR(1) NOT NULL DEFAULT '0',
	Generada CHAR(1) NOT NULL DEFAULT '0',
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (CuentaClave, ReferenciaClave, Fecha)
) ENGINE=InnoDB;

-- Supplier credit-note ledger entries, grouped in a policy by the credit note's comprobante.
CREATE TABLE PartidasProveedoresNC (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdComprobante INT UNSIGNED NOT NULL,
	Cuenta VARCHAR(60) NULL,
	Referencia VARCHAR(60) NULL,
	Concepto VARCHAR(200) NULL,
	Importe DECIMAL(18,2) NOT NULL,
	TipoAsiento VARCHAR(10) NULL,
	Autorizado CHAR(1) NOT NULL DEFAULT '0',
	Generada CHAR(1) NOT NULL DEFAULT '0',
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdComprobante)
) ENGINE=InnoDB;

-- Accounting accounts, searched by credit request (Solicitud) or name.
CREATE TABLE CuentasContables (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Cuenta VARCHAR(30) NOT NULL,
	Nombre VARCHAR(150) NOT NULL,
	Solicitud VARCHAR(30) NULL,
	KEY (Solicitud)
) ENGINE=InnoDB;

-- Sale payments and customer credit balances.

-- Customers; client 1 is BMCajas.PUBLICO_GENERAL.
CREATE TABLE Clientes (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(150) NOT NULL,
	Email VARCHAR(150) NULL,
	Telefono1 VARCHAR(30) NULL,
	Telefono2 VARCHAR(30) NULL,
	Telefono3 VARCHAR(30) NULL,
	idprospecto INT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Instalment terms: Duracion periods of CveTipo (DIA, SEM, MES, ANI).
CREATE TABLE Plazos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	CveTipo VARCHAR(3) NOT NULL,
	Duracion INT UNSIGNED NOT NULL
) ENGINE=InnoDB;

-- A sale's credit policy: its form of credit and its term (IdPlazo 0: no term, paid at once).
CREATE TABLE PoliticasCredito (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(100) NOT NULL,
	IdFormaCredito INT UNSIGNED NOT NULL,
	IdPlazo INT UNSIGNED NOT NULL DEFAULT 0,
	CveSeguro VARCHAR(1) NOT NULL DEFAULT 'N'
) ENGINE=InnoDB;

-- Sale headers; CveStatus AUT/PAG/CAN, CveTipo APA (layaway) or FIN. The balance (Saldo) is not stored:
-- Ventas_ObtenerPorId computes it as Importe less the payments collected at the till.
CREATE TABLE Ventas (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdCliente INT UNSIGNED NOT NULL,
	IdRazonSocial INT UNSIGNED NOT NULL DEFAULT 1,
	IdDireccion INT UNSIGNED NOT NULL DEFAULT 0,
	IdSucursal INT UNSIGNED NOT NULL,
	IdVendedor INT UNSIGNED NOT NULL DEFAULT 0,
	IdPolitica INT UNSIGNED NOT NULL,
	FechaVenta DATETIME NOT NULL,
	Subtotal DECIMAL(18,2) NOT NULL DEFAULT 0,
	Impuesto DECIMAL(18,2) NOT NULL DEFAULT 0,
	PorcentajeImpuesto DECIMAL(7,4) NOT NULL DEFAULT 0,
	Importe DECIMAL(18,2) NOT NULL,
	Descuento DECIMAL(18,2) NOT NULL DEFAULT 0,
	Enganche DECIMAL(18,2) NOT NULL DEFAULT 0,
	CveTipo VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	CveCobrada VARCHAR(1) NOT NULL DEFAULT 'N',
	CveFacturada VARCHAR(1) NOT NULL DEFAULT 'N',
	CveFinalizado VARCHAR(1) NOT NULL DEFAULT 'N',
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Delivery (transport) orders and the sales each one carries.
CREATE TABLE OrdenesTransporte (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Fecha DATETIME NOT NULL
) ENGINE=InnoDB;

CREATE TABLE OrdenesTransporteVentas (
	IdOrden INT UNSIGNED NOT NULL,
	IdVenta INT UNSIGNED NOT NULL,
	PRIMARY KEY (IdOrden, IdVenta)
) ENGINE=InnoDB;

-- Customer credit balances. CveStatus NUE while Saldo is left, COM once used up, CAN cancelled. A refund is
-- authorized (CveDevolver S, ImporteDevolucion) and then paid out from a cash movement.
CREATE TABLE SaldosAFavor (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	CveOrigen VARCHAR(3) NOT NULL,
	IdOrigen INT UNSIGNED NOT NULL DEFAULT 0,
	IdCliente INT UNSIGNED NOT NULL,
	Importe DECIMAL(18,2) NOT NULL,
	Saldo DECIMAL(18,2) NOT NULL,
	CveDevolver VARCHAR(1) NOT NULL DEFAULT 'N',
	ImporteDevolucion DECIMAL(18,2) NOT NULL DEFAULT 0,
	IdMovimientoDevolucion INT UNSIGNED NOT NULL DEFAULT 0,
	FechaDevolucion DATETIME NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Comprobantes (invoices, receipts, credit notes); Folio runs per Serie.
CREATE TABLE Comprobantes (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	CveTipo VARCHAR(3) NOT NULL,
	CveOrigen VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	IdMovimiento INT UNSIGNED NOT NULL DEFAULT 0,
	IdVenta INT UNSIGNED NOT NULL DEFAULT 0,
	IdRazonSocial INT UNSIGNED NOT NULL DEFAULT 0,
	IdDireccion INT UNSIGNED NOT NULL DEFAULT 0,
	Serie VARCHAR(10) NULL,
	Folio INT UNSIGNED NOT NULL DEFAULT 0,
	Fecha DATETIME NOT NULL,
	PorcentajeImpuesto DECIMAL(7,4) NOT NULL DEFAULT 0,
	PorcentajeInteres DECIMAL(7,4) NOT NULL DEFAULT 0,
	Subtotal DECIMAL(18,2) NOT NULL DEFAULT 0,
	PrimerPago DECIMAL(18,2) NOT NULL DEFAULT 0,
	Intereses DECIMAL(18,2) NOT NULL DEFAULT 0,
	Impuesto DECIMAL(18,2) NOT NULL DEFAULT 0,
	Importe DECIMAL(18,2) NOT NULL DEFAULT 0,
	Observaciones VARCHAR(500) NULL,
	CveSatStatus VARCHAR(10) NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (Serie, Folio),
	KEY (IdVenta)
) ENGINE=InnoDB;

-- Comprobante lines (conceptos).
CREATE TABLE ComprobantesDeta (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdComprobante INT UNSIGNED NOT NULL,
	IdArticulo INT UNSIGNED NOT NULL,
	Cantidad DECIMAL(18,4) NOT NULL,
	IVA DECIMAL(18,2) NOT NULL DEFAULT 0,
	ImporteTotal DECIMAL(18,2) NOT NULL,
	CveOrigenPrecio VARCHAR(3) NULL,
	CveTipo VARCHAR(3) NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdComprobante)
) ENGINE=InnoDB;

-- Comprobante IdSustituido is replaced by IdSustituto (0: by one not made yet).
CREATE TABLE ComprobantesSustituciones (
	IdSustituto INT UNSIGNED NOT NULL,
	IdSustituido INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- Customers' Ultracrédito credits (cesiones); EstatusWebservice 1 once the sale's invoice was reported to CrediErp.
CREATE TABLE CreditoRealClientes (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdCliente INT UNSIGNED NOT NULL DEFAULT 0,
	IdVenta INT UNSIGNED NOT NULL DEFAULT 0,
	IdComprobante INT UNSIGNED NOT NULL DEFAULT 0,
	Nombre VARCHAR(150) NULL,
	Solicitud VARCHAR(40) NULL,
	CveTipo VARCHAR(3) NOT NULL,
	CveCobrarComision VARCHAR(3) NOT NULL DEFAULT 'N',
	CveCobrarRecargo VARCHAR(3) NOT NULL DEFAULT 'N',
	CveStatus VARCHAR(3) NOT NULL,
	EstatusWebservice INT NOT NULL DEFAULT 0,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdVenta),
	KEY (Solicitud)
) ENGINE=InnoDB;

-- Commission invoicing and insurance policies.

-- A sale's lines: Importe = Cantidad x PrecioUnitario - Descuento + Impuesto.
CREATE TABLE VentasDetalle (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdVenta INT UNSIGNED NOT NULL,
	IdArticulo INT UNSIGNED NOT NULL,
	IdDescuento INT UNSIGNED NOT NULL DEFAULT 0,
	Cantidad INT UNSIGNED NOT NULL,
	Cancelados INT UNSIGNED NOT NULL DEFAULT 0,
	PrecioUnitario DECIMAL(18,2) NOT NULL,
	PrecioPolitica DECIMAL(18,2) NOT NULL DEFAULT 0,
	Descuento DECIMAL(18,2) NOT NULL DEFAULT 0,
	Impuesto DECIMAL(18,2) NOT NULL DEFAULT 0,
	Importe DECIMAL(18,2) NOT NULL,
	CveOrigenPrecio VARCHAR(3) NOT NULL,
	CveTipo VARCHAR(3) NOT NULL,
	CveTipoEngrega VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdVenta)
) ENGINE=InnoDB;

-- The authorizations a sale waits for, each with the reason Ventas_Procesar found.
CREATE TABLE Autorizaciones (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdVenta INT UNSIGNED NOT NULL,
	Descripcion VARCHAR(200) NOT NULL,
	Fecha DATETIME NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdVenta)
) ENGINE=InnoDB;

-- Commission payments (Pagos of type COM) billed by an invoice.
CREATE TABLE ComprobantesPagoComisiones (
	IdComprobante INT UNSIGNED NOT NULL,
	IdPago INT UNSIGNED NOT NULL,
	Fecha DATETIME NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	PRIMARY KEY (IdComprobante, IdPago),
	KEY (IdPago)
) ENGINE=InnoDB;

-- Credit-life insurance policies: the sale, its invoice, the beneficiary and the coverage dates; CveStatus CAN when cancelled.
CREATE TABLE PolizasSeguro (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdVenta INT UNSIGNED NOT NULL,
	IdFactura INT UNSIGNED NOT NULL,
	Nombre VARCHAR(60) NULL,
	SegundoNombre VARCHAR(60) NULL,
	Paterno VARCHAR(60) NULL,
	Materno VARCHAR(60) NULL,
	FechaInicial DATETIME NOT NULL,
	FechaFinal DATETIME NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdVenta)
) ENGINE=InnoDB;

-- Ultracrédito payments, credit-provider instalments and counter-receipts. Pagos.IdPagoWeb is the id that
-- CrediErp gave a payment reported to it.

-- Instalments of a customer credit as the credit provider sends them (Referencia within the credit's Solicitud):
-- CveTipo PAR for ordinary instalments, SEC for sequence records, CveStatus PRO (scheduled), ENV (sent, no longer changed) or CAN.
CREATE TABLE PagosUltraCreditos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	IdCreditoCliente INT UNSIGNED NOT NULL,
	Referencia VARCHAR(40) NOT NULL,
	FechaVencimiento DATETIME NULL,
	Parcialidad DECIMAL(18,2) NOT NULL DEFAULT 0,
	CveTipo VARCHAR(3) NULL,
	CveStatus VARCHAR(3) NOT NULL,
	Observaciones VARCHAR(500) NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	UNIQUE KEY (IdCreditoCliente, Referencia)
) ENGINE=InnoDB;

-- The collection payments linked to an instalment; a payment is linked to one instalment at most.
CREATE TABLE PagosUltraCreditosPagos (
	IdPago INT UNSIGNED NOT NULL PRIMARY KEY,
	IdPagoCredito INT UNSIGNED NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (IdPagoCredito)
) ENGINE=InnoDB;

-- Counter-receipts (CveTipo ULT) of the payments that the credit provider owes; CveStatus NUE, CAN once cancelled.
CREATE TABLE Contrarecibos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Fecha DATETIME NOT NULL,
	FechaPago DATETIME NULL,
	Importe DECIMAL(18,2) NOT NULL,
	CveTipo VARCHAR(3) NOT NULL,
	CveStatus VARCHAR(3) NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;

CREATE TABLE ContrarecibosPagos (
	IdContrarecibo INT UNSIGNED NOT NULL,
	IdPago INT UNSIGNED NOT NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	PRIMARY KEY (IdContrarecibo, IdPago),
	KEY (IdPago)
) ENGINE=InnoDB;

-- The second-credit order of a credit request, recomputed from its account statement after each payment by amount:
-- the instalments' total, what is collected, what is overdue, and the amount approved (Importe).
CREATE TABLE OrdenesNuevoCredito (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Solicitud VARCHAR(40) NOT NULL UNIQUE,
	IdCreditoCliente INT UNSIGNED NOT NULL,
	IdCliente INT UNSIGNED NOT NULL,
	IdVenta INT UNSIGNED NOT NULL,
	ImporteCredito DECIMAL(18,2) NOT NULL,
	ImportePagado DECIMAL(18,2) NOT NULL,
	ImporteVencido DECIMAL(18,2) NOT NULL,
	Importe DECIMAL(18,2) NOT NULL,
	Fecha DATETIME NOT NULL,
	KEY (IdCliente)
) ENGINE=InnoDB;

-- Instalments with what is read from their credit (sale, request) and its invoice, and the date of their last linked payment.
CREATE VIEW PagosCreditosVista AS
	SELECT pc.*, cr.IdVenta, cr.IdComprobante, cr.Solicitud AS ReferenciaCredito, f.Serie, f.Folio,
		(SELECT MAX(p.FechaPago) FROM PagosUltraCreditosPagos l JOIN Pagos p ON p.Id = l.IdPago WHERE l.IdPagoCredito = pc.Id) AS FechaPago
	FROM PagosUltraCreditos pc JOIN CreditoRealClientes cr ON cr.Id = pc.IdCreditoCliente LEFT JOIN Comprobantes f ON f.Id = cr.IdComprobante;

-- Comprobantes: receivers, stamps, emission data.

-- SAT tax regimes (régimen fiscal), by their SAT key.
CREATE TABLE RegimenesFiscales (
	Id INT UNSIGNED PRIMARY KEY,
	Descripcion VARCHAR(150) NOT NULL
) ENGINE=InnoDB;

-- Generic RFCs (general public, foreigners): a comprobante with one never reuses a razón social found by RFC.
CREATE TABLE RFCsGenericos (
	RFC VARCHAR(13) PRIMARY KEY
) ENGINE=InnoDB;

-- Razones sociales (the receiver's fiscal name, RFC and tax regime); 1 is the general public.
CREATE TABLE RazonesSociales (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	RFC VARCHAR(13) NOT NULL,
	Nombre VARCHAR(250) NOT NULL,
	RegimenFiscal INT UNSIGNED NOT NULL DEFAULT 0,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	KEY (RFC)
) ENGINE=InnoDB;

-- The places of a razón social (Lugar): its addresses, each with a description.
CREATE TABLE RazonesSocialesDirecciones (
	IdRazonSocial INT UNSIGNED NOT NULL,
	IdDireccion INT UNSIGNED NOT NULL,
	Descripcion VARCHAR(150) NULL,
	PRIMARY KEY (IdRazonSocial, IdDireccion)
) ENGINE=InnoDB;

-- The razones sociales a client invoices with.
CREATE TABLE ClientesRazonesSociales (
	IdCliente INT UNSIGNED NOT NULL,
	IdRazonSocial INT UNSIGNED NOT NULL,
	PRIMARY KEY (IdCliente, IdRazonSocial)
) ENGINE=InnoDB;

-- The stamp (timbre fiscal) of an issued comprobante: UUID, stamp date, XML and PDF file names; CveStatus ACT, CAN
-- once the stamp is cancelled.
CREATE TABLE Timbres (
	IdComprobante INT UNSIGNED PRIMARY KEY,
	UUID VARCHAR(40) NOT NULL,
	Fecha DATETIME NOT NULL,
	CveStatus VARCHAR(3) NOT NULL DEFAULT 'ACT',
	XML VARCHAR(500) NULL,
	PDF VARCHAR(500) NULL,
	ModificadoPor INT UNSIGNED NOT NULL DEFAULT 0,
	UNIQUE KEY (UUID)
) ENGINE=InnoDB;

-- What a comprobante was issued with (Comprobantes.EmisionInfo): e-mails, payment data, CFDI use, caja.
CREATE TABLE ComprobantesEmision (
	IdComprobante INT UNSIGNED PRIMARY KEY,
	Emails VARCHAR(500) NULL,
	CuentaPago VARCHAR(50) NULL,
	FormaPago VARCHAR(100) NULL,
	FormaPagoEnum INT NOT NULL DEFAULT 0,
	MetodoPago VARCHAR(10) NULL,
	MetodoPagoNombre VARCHAR(100) NULL,
	CondicionesPago VARCHAR(200) NULL,
	NumeroParcialidades INT UNSIGNED NOT NULL DEFAULT 0,
	UsoCFDI INT NOT NULL DEFAULT 0,
	NombreUsoCFDI VARCHAR(100) NULL,
	IdCaja INT NOT NULL DEFAULT 0
) ENGINE=InnoDB;

-- The payments a payment CFDI (CFDIPagosv3) covers.
CREATE TABLE ComprobantesPagos (
	IdComprobante INT UNSIGNED NOT NULL,
	IdPago INT UNSIGNED NOT NULL,
	PRIMARY KEY (IdComprobante, IdPago)
) ENGINE=InnoDB;

-- A comprobante as the reads return it: with its receiver's RFC and name (RazonSocial), its emission data and the
-- file names of its stamp.
CREATE VIEW ComprobantesVista AS
	SELECT c.*, r.RFC, r.Nombre AS RazonSocial, e.Emails, e.CuentaPago, e.FormaPago, e.FormaPagoEnum, e.MetodoPago, e.MetodoPagoNombre,
		e.CondicionesPago, e.NumeroParcialidades, e.UsoCFDI, e.NombreUsoCFDI, e.IdCaja, t.XML AS NombreXML, t.PDF AS NombrePDF
	FROM Comprobantes c LEFT JOIN RazonesSociales r ON r.Id = c.IdRazonSocial LEFT JOIN ComprobantesEmision e ON e.IdComprobante = c.Id
		LEFT JOIN Timbres t ON t.IdComprobante = c.Id;

-- Articles; the seed holds the two that Globales names.
CREATE TABLE Articulos (
	Id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	Nombre VARCHAR(150) NOT NULL
) ENGINE=InnoDB;
