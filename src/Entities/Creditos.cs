/*
 * Describes credit records: installments, new-credit orders, client credit assignments, credit
 * forms, policies and terms. Each is filled from the current row of a DbDataReader by its Extract
 * method through Lector, which turns a missing or null column into 0, null, DateTime.MinValue or
 * an enum's zero value. PagosCreditos reads every remaining row of a reader into installments.
 * InfoPagoCredito only groups such lists with related documents, sales and payments for a caller
 * to fill. Properties marked as not being columns, such as Pagos and Anterior, are never set by
 * Extract.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Parcialidad de un crédito (Ultracrédito).</summary>
	public class PagoCredito
	{
		public uint Id { get; set; }
		public uint IdCreditoCliente { get; set; }
		public uint IdVenta { get; set; }
		public uint IdComprobante { get; set; }
		public string Referencia { get; set; }
		public string ReferenciaCredito { get; set; }
		public string Serie { get; set; }
		public uint Folio { get; set; }
		public DateTime FechaVencimiento { get; set; }
		public decimal Parcialidad { get; set; }
		public TipoPagoCredito TipoCredito { get; set; }
		public StatusPagoCredito Status { get; set; }
		public uint ModificadoPor { get; set; }
		/// <summary>Pagos de cobranza aplicados (no es columna).</summary>
		public Pagos Pagos { get; set; }
		/// <summary>Versión guardada antes del cambio (no es columna).</summary>
		public PagoCredito Anterior { get; set; }

		public PagoCredito() { }
		public PagoCredito(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdCreditoCliente = Lector.UInt(reader, "IdCreditoCliente");
			IdVenta = Lector.UInt(reader, "IdVenta");
			IdComprobante = Lector.UInt(reader, "IdComprobante");
			Referencia = Lector.Texto(reader, "Referencia");
			ReferenciaCredito = Lector.Texto(reader, "ReferenciaCredito");
			Serie = Lector.Texto(reader, "Serie");
			Folio = Lector.UInt(reader, "Folio");
			// A null or absent due date becomes DateTime.MinValue, which sorts before every real
			// date if installments are ordered by it.
			FechaVencimiento = Lector.Fecha(reader, "FechaVencimiento");
			Parcialidad = Lector.Decimal(reader, "Parcialidad");
			// CveTipo is parsed as TipoPagoCredito into TipoCredito, and CveStatus as
			// StatusPagoCredito. An unknown key in either throws FormatException, and a blank one
			// gives the enum's zero value.
			TipoCredito = Lector.Enumerado<TipoPagoCredito>(reader, "CveTipo");
			Status = Lector.Enumerado<StatusPagoCredito>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de parcialidades de crédito.</summary>
	public class PagosCreditos : List<PagoCredito>
	{
		public PagosCreditos() { }
		public PagosCreditos(int capacity) : base(capacity) { }
		/// <summary>
		/// Delegates to Extract, which is also public. Calling Extract again on an existing list
		/// appends the reader's remaining rows without clearing earlier ones, so the same result
		/// read twice leaves duplicates.
		/// </summary>
		public PagosCreditos(DbDataReader reader) { Extract(reader); }
		/// <summary>Agrega todos los renglones.</summary>
		public void Extract(DbDataReader reader) { while (reader.Read()) Add(new PagoCredito(reader)); }
	}

	/// <summary>Información de parcialidades de crédito con sus comprobantes, ventas y pagos.</summary>
	public class InfoPagoCredito
	{
		/// <summary>
		/// All four lists start null and nothing here creates or fills them, so code reading an
		/// InfoPagoCredito must check each for null.
		/// </summary>
		public PagosCreditos Creditos { get; set; }
		public Comprobantes Comprobantes { get; set; }
		public Ventas Documentos { get; set; }
		public Pagos Pagos { get; set; }
	}

	/// <summary>Orden de nuevo crédito (segundo crédito) de una solicitud.</summary>
	public class Ordennuevocredito
	{
		public uint Id { get; set; }
		public string Solicitud { get; set; }
		public uint IdCreditoCliente { get; set; }
		public uint IdCliente { get; set; }
		public uint IdVenta { get; set; }
		/// <summary>
		/// ImporteCredito, ImportePagado and ImporteVencido are read as stored, and Importe is not
		/// computed from them here. Each missing column becomes 0m.
		/// </summary>
		public decimal ImporteCredito { get; set; }
		public decimal ImportePagado { get; set; }
		public decimal ImporteVencido { get; set; }
		/// <summary>Importe aprobado para el nuevo crédito.</summary>
		public decimal Importe { get; set; }
		public DateTime Fecha { get; set; }

		public Ordennuevocredito() { }
		public Ordennuevocredito(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Solicitud = Lector.Texto(reader, "Solicitud");
			IdCreditoCliente = Lector.UInt(reader, "IdCreditoCliente");
			IdCliente = Lector.UInt(reader, "IdCliente");
			IdVenta = Lector.UInt(reader, "IdVenta");
			ImporteCredito = Lector.Decimal(reader, "ImporteCredito");
			ImportePagado = Lector.Decimal(reader, "ImportePagado");
			ImporteVencido = Lector.Decimal(reader, "ImporteVencido");
			Importe = Lector.Decimal(reader, "Importe");
			Fecha = Lector.Fecha(reader, "Fecha");
		}
	}

	/// <summary>Cesión de crédito de un cliente.</summary>
	public class CesionCliente
	{
		public uint Id { get; set; }
		public uint IdCliente { get; set; }
		public uint IdVenta { get; set; }
		public uint IdComprobante { get; set; }
		public string Nombre { get; set; }
		public string Solicitud { get; set; }
		public TipoCreditoRealCliente Tipo { get; set; }
		/// <summary>
		/// Both charge flags are Logical keys read from text columns, so an unrecognized key throws
		/// FormatException instead of defaulting.
		/// </summary>
		public Logical CobrarComision { get; set; }
		public Logical CobrarRecargo { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public CesionCliente() { }
		public CesionCliente(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdCliente = Lector.UInt(reader, "IdCliente");
			IdVenta = Lector.UInt(reader, "IdVenta");
			IdComprobante = Lector.UInt(reader, "IdComprobante");
			Nombre = Lector.Texto(reader, "Nombre");
			Solicitud = Lector.Texto(reader, "Solicitud");
			Tipo = Lector.Enumerado<TipoCreditoRealCliente>(reader, "CveTipo");
			CobrarComision = Lector.Enumerado<Logical>(reader, "CveCobrarComision");
			CobrarRecargo = Lector.Enumerado<Logical>(reader, "CveCobrarRecargo");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Forma de crédito de una venta.</summary>
	public class FormaCredito
	{
		public uint Id { get; set; }
		public string Nombre { get; set; }

		public FormaCredito() { }
		public FormaCredito(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Nombre = Lector.Texto(reader, "Nombre");
		}
	}

	/// <summary>Política de crédito.</summary>
	public class PoliticaCredito
	{
		public Logical Seguro { get; set; }
		public uint IdPlazo { get; set; }

		public PoliticaCredito() { }
		public PoliticaCredito(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// CveSeguro is a text key mapped onto Logical. If the columns are missing, Seguro
			// stays at Logical's zero value and IdPlazo at 0.
			Seguro = Lector.Enumerado<Logical>(reader, "CveSeguro");
			IdPlazo = Lector.UInt(reader, "IdPlazo");
		}
	}

	/// <summary>Plazo: duración en unidades de su tipo.</summary>
	public class Plazo
	{
		public TipoPlazo Tipo { get; set; }
		/// <summary>
		/// Duracion is read as a plain count with no unit of its own. It means something only
		/// together with Tipo, and Plazo does no conversion between them.
		/// </summary>
		public uint Duracion { get; set; }

		public Plazo() { }
		public Plazo(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Tipo = Lector.Enumerado<TipoPlazo>(reader, "CveTipo");
			Duracion = Lector.UInt(reader, "Duracion");
		}
	}
}
