/*
 * Holds tax-document records: Comprobante, its issuance-detail subclass EmisionComprobante, line
 * items, stamp data and paid-payment links. Each is filled from the current row of a DbDataReader
 * through Lector. Extract is virtual on Comprobante, and both classes' reader constructors reach
 * the most-derived override, so an EmisionComprobante built from a row also gets its issuance
 * columns. Properties documented as not being columns are never touched by Extract and stay null
 * until a caller assigns them. The list classes read every remaining row of a reader, one entity
 * per row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Comprobante (factura, remisión, nota de crédito, CFDI...).</summary>
	public class Comprobante
	{
		public uint Id { get; set; }
		public TipoComprobante Tipo { get; set; }
		public OrigenComprobante Origen { get; set; }
		public StatusComprobante Status { get; set; }
		public uint IdMovimiento { get; set; }
		public uint IdVenta { get; set; }
		public uint IdRazonSocial { get; set; }
		public uint IdDireccion { get; set; }
		public string Serie { get; set; }
		public uint Folio { get; set; }
		/// <summary>
		/// A null or absent Fecha column becomes DateTime.MinValue instead of failing.
		/// </summary>
		public DateTime Fecha { get; set; }
		/// <summary>
		/// Rates and amounts are read as stored, with no arithmetic, so Subtotal, Impuesto and
		/// Importe are not checked against each other here. Any missing column becomes 0m.
		/// </summary>
		public decimal PorcentajeImpuesto { get; set; }
		public decimal PorcentajeInteres { get; set; }
		public decimal Subtotal { get; set; }
		public decimal PrimerPago { get; set; }
		public decimal Intereses { get; set; }
		public decimal Impuesto { get; set; }
		public decimal Importe { get; set; }
		public string Observaciones { get; set; }
		/// <summary>Nombre de la razón social del receptor.</summary>
		public string RazonSocial { get; set; }
		public string RFC { get; set; }
		public uint ModificadoPor { get; set; }
		/// <summary>Dirección del receptor (no es columna).</summary>
		public Lugar Direccion { get; set; }
		/// <summary>Renglones (no es columna).</summary>
		public Conceptos Conceptos { get; set; }
		/// <summary>Timbre fiscal (no es columna).</summary>
		public Timbre Timbre { get; set; }

		public Comprobante() { }
		public Comprobante(DbDataReader reader) { Extract(reader); }

		/// <summary>
		/// Virtual so that the base constructor taking a reader dispatches to
		/// EmisionComprobante.Extract when the object being built is an EmisionComprobante.
		/// Overrides must call base.Extract to fill the shared columns.
		/// </summary>
		public virtual void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Tipo = Lector.Enumerado<TipoComprobante>(reader, "CveTipo");
			Origen = Lector.Enumerado<OrigenComprobante>(reader, "CveOrigen");
			Status = Lector.Enumerado<StatusComprobante>(reader, "CveStatus");
			IdMovimiento = Lector.UInt(reader, "IdMovimiento");
			IdVenta = Lector.UInt(reader, "IdVenta");
			IdRazonSocial = Lector.UInt(reader, "IdRazonSocial");
			IdDireccion = Lector.UInt(reader, "IdDireccion");
			Serie = Lector.Texto(reader, "Serie");
			Folio = Lector.UInt(reader, "Folio");
			Fecha = Lector.Fecha(reader, "Fecha");
			PorcentajeImpuesto = Lector.Decimal(reader, "PorcentajeImpuesto");
			PorcentajeInteres = Lector.Decimal(reader, "PorcentajeInteres");
			Subtotal = Lector.Decimal(reader, "Subtotal");
			PrimerPago = Lector.Decimal(reader, "PrimerPago");
			Intereses = Lector.Decimal(reader, "Intereses");
			Impuesto = Lector.Decimal(reader, "Impuesto");
			Importe = Lector.Decimal(reader, "Importe");
			Observaciones = Lector.Texto(reader, "Observaciones");
			RazonSocial = Lector.Texto(reader, "RazonSocial");
			RFC = Lector.Texto(reader, "RFC");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de comprobantes.</summary>
	public class Comprobantes : List<Comprobante>
	{
		public Comprobantes() { }
		public Comprobantes(int capacity) : base(capacity) { }
		/// <summary>
		/// Builds only plain Comprobante objects, so issuance columns present in the result are
		/// ignored here; EmisionComprobantes keeps them.
		/// </summary>
		public Comprobantes(DbDataReader reader) { while (reader.Read()) Add(new Comprobante(reader)); }
	}

	/// <summary>Comprobante con los datos de su emisión (CFDI).</summary>
	public class EmisionComprobante : Comprobante
	{
		/// <summary>Pagos que ampara (no es columna).</summary>
		public Pagos Pagos { get; set; }
		/// <summary>Descuentos aplicados (no es columna).</summary>
		public Pagos Descuentos { get; set; }
		/// <summary>Comprobante al que sustituye (no es columna).</summary>
		public Comprobante Sustituye { get; set; }
		/// <summary>Comprobantes relacionados (no es columna).</summary>
		public EmisionComprobantes Relacionado { get; set; }
		public string TipoRelacion { get; set; }
		public int IdCaja { get; set; }
		public uint IdFacturacionDir { get; set; }
		/// <summary>Dirección de facturación (no es columna).</summary>
		public Lugar FacturacionDir { get; set; }
		public string Emails { get; set; }
		public string CuentaPago { get; set; }
		public string FormaPago { get; set; }
		public int FormaPagoEnum { get; set; }
		/// <summary>Clave SAT del método de pago (PUE/PPD).</summary>
		public string MetodoPago { get; set; }
		public string MetodoPagoNombre { get; set; }
		public string CondicionesPago { get; set; }
		public uint NumeroParcialidades { get; set; }
		public int UsoCFDI { get; set; }
		public string NombreUsoCFDI { get; set; }
		/// <summary>Forma de crédito de la venta (no es columna).</summary>
		public FormaCredito FormaCredito { get; set; }
		public bool EsUltracredito { get; set; }
		public string NombreXML { get; set; }
		public string NombrePDF { get; set; }

		public EmisionComprobante() { }
		/// <summary>
		/// Runs only the base constructor. That constructor's call to the virtual Extract reaches
		/// the override below, which reads the base columns and then the issuance columns, so no
		/// separate Extract call is needed here.
		/// </summary>
		public EmisionComprobante(DbDataReader reader) : base(reader) { }

		public override void Extract(DbDataReader reader)
		{
			// Called first so the shared Comprobante columns are set along with the issuance ones.
			// Without it, Id, amounts, Serie and Folio would stay at their defaults.
			base.Extract(reader);
			TipoRelacion = Lector.Texto(reader, "TipoRelacion");
			// IdCaja, FormaPagoEnum and UsoCFDI are signed ints read with Lector.Int, unlike the
			// uint identifiers elsewhere. A missing or null column gives 0.
			IdCaja = Lector.Int(reader, "IdCaja");
			IdFacturacionDir = Lector.UInt(reader, "IdFacturacionDir");
			Emails = Lector.Texto(reader, "Emails");
			CuentaPago = Lector.Texto(reader, "CuentaPago");
			FormaPago = Lector.Texto(reader, "FormaPago");
			FormaPagoEnum = Lector.Int(reader, "FormaPagoEnum");
			MetodoPago = Lector.Texto(reader, "MetodoPago");
			MetodoPagoNombre = Lector.Texto(reader, "MetodoPagoNombre");
			CondicionesPago = Lector.Texto(reader, "CondicionesPago");
			NumeroParcialidades = Lector.UInt(reader, "NumeroParcialidades");
			UsoCFDI = Lector.Int(reader, "UsoCFDI");
			NombreUsoCFDI = Lector.Texto(reader, "NombreUsoCFDI");
			// Lector.Bool gives false for a missing or null column. For a numeric column, any
			// nonzero value converts to true, e.g. 1 gives true and 0 gives false.
			EsUltracredito = Lector.Bool(reader, "EsUltracredito");
			NombreXML = Lector.Texto(reader, "NombreXML");
			NombrePDF = Lector.Texto(reader, "NombrePDF");
		}
	}

	/// <summary>Lista de comprobantes con datos de emisión.</summary>
	public class EmisionComprobantes : List<EmisionComprobante>
	{
		public EmisionComprobantes() { }
		public EmisionComprobantes(int capacity) : base(capacity) { }
		public EmisionComprobantes(DbDataReader reader) { while (reader.Read()) Add(new EmisionComprobante(reader)); }
	}

	/// <summary>Renglón (concepto) de un comprobante.</summary>
	public class Concepto
	{
		public uint Id { get; set; }
		public uint IdComprobante { get; set; }
		public uint IdArticulo { get; set; }
		public decimal Cantidad { get; set; }
		public decimal IVA { get; set; }
		public decimal ImporteTotal { get; set; }
		public OrigenPrecio OrigenPrecio { get; set; }
		public TipoArticulo Tipo { get; set; }
		public uint ModificadoPor { get; set; }

		public Concepto() { }
		public Concepto(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdComprobante = Lector.UInt(reader, "IdComprobante");
			IdArticulo = Lector.UInt(reader, "IdArticulo");
			Cantidad = Lector.Decimal(reader, "Cantidad");
			IVA = Lector.Decimal(reader, "IVA");
			ImporteTotal = Lector.Decimal(reader, "ImporteTotal");
			OrigenPrecio = Lector.Enumerado<OrigenPrecio>(reader, "CveOrigenPrecio");
			// The column name CveTipo is also used on Comprobante, but here it is parsed as
			// TipoArticulo. The target enum decides which [Clave] keys are accepted, so the same
			// text can be valid in one place and throw FormatException in the other.
			Tipo = Lector.Enumerado<TipoArticulo>(reader, "CveTipo");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de conceptos.</summary>
	public class Conceptos : List<Concepto>
	{
		public Conceptos() { }
		public Conceptos(int capacity) : base(capacity) { }
		/// <summary>
		/// Drains the remaining rows into Concepto objects. The list belongs to no Comprobante
		/// until a caller assigns it to Comprobante.Conceptos.
		/// </summary>
		public Conceptos(DbDataReader reader) { while (reader.Read()) Add(new Concepto(reader)); }
	}

	/// <summary>Timbre fiscal de un comprobante.</summary>
	public class Timbre
	{
		public uint IdComprobante { get; set; }
		public string UUID { get; set; }
		public DateTime Fecha { get; set; }
		public Status Status { get; set; }

		public Timbre() { }
		public Timbre(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// Timbre has no Id of its own and is keyed by IdComprobante. A missing Fecha becomes
			// DateTime.MinValue.
			IdComprobante = Lector.UInt(reader, "IdComprobante");
			UUID = Lector.Texto(reader, "UUID");
			Fecha = Lector.Fecha(reader, "Fecha");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
		}
	}

	/// <summary>Pago amparado por un comprobante de pagos.</summary>
	public class ComprobantePago
	{
		public uint IdPago { get; set; }

		public ComprobantePago() { }
		public ComprobantePago(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// Only IdPago is read, and any other columns in the row are ignored. A missing or null
			// IdPago becomes 0.
			IdPago = Lector.UInt(reader, "IdPago");
		}
	}

	/// <summary>Lista de pagos de comprobantes de pagos.</summary>
	public class ComprobantePagos : List<ComprobantePago>
	{
		public ComprobantePagos() { }
		public ComprobantePagos(int capacity) : base(capacity) { }
		public ComprobantePagos(DbDataReader reader) { while (reader.Read()) Add(new ComprobantePago(reader)); }
	}

#pragma warning disable CS8981
	/// <summary>Respuesta del servicio de cancelación de timbres.</summary>
	public class timbrecancelado
	{
		/// <summary>Código de estado que responde el servicio.</summary>
		public string codigo { get; set; }
	}
#pragma warning restore CS8981
}
