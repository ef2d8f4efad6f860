/*
 * Turns result rows for payments, cheques, saldos a favor, contrarecibos and insurance policies
 * into objects. The single-row constructors call Extract on the reader's current row, so the
 * caller must first have advanced it with Read. The list classes instead call Read themselves
 * until it returns false, adding one object per row. Related objects held by Pago and Contrarecibo
 * (Cheque, Comprobante, Pagos) are not read by Extract and stay null until the caller sets them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Pago o parcialidad de una venta. Se ordena por Importe.</summary>
	public class Pago : IComparable<Pago>
	{
		public uint Id { get; set; }
		public uint IdVenta { get; set; }
		public uint IdComprobante { get; set; }
		public uint IdMetodoPago { get; set; }
		public uint IdSaldoAFavor { get; set; }
		public decimal Importe { get; set; }
		public DateTime FechaProgramada { get; set; }
		public DateTime FechaPago { get; set; }
		public TipoPago Tipo { get; set; }
		public StatusPago Status { get; set; }
		public uint ModificadoPor { get; set; }
		/// <summary>Cheque del pago (no es columna).</summary>
		public Cheque Cheque { get; set; }
		/// <summary>Comprobante del pago (no es columna).</summary>
		public Comprobante Comprobante { get; set; }

		public Pago() { }
		/// <summary>
		/// Reads the current row only and never calls Read, so the reader must already be
		/// positioned on a row.
		/// </summary>
		public Pago(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdVenta = Lector.UInt(reader, "IdVenta");
			IdComprobante = Lector.UInt(reader, "IdComprobante");
			IdMetodoPago = Lector.UInt(reader, "IdMetodoPago");
			IdSaldoAFavor = Lector.UInt(reader, "IdSaldoAFavor");
			Importe = Lector.Decimal(reader, "Importe");
			FechaProgramada = Lector.Fecha(reader, "FechaProgramada");
			FechaPago = Lector.Fecha(reader, "FechaPago");
			// Tipo and Status come from the key columns CveTipo and CveStatus, not from columns
			// named after the properties.
			Tipo = Lector.Enumerado<TipoPago>(reader, "CveTipo");
			Status = Lector.Enumerado<StatusPago>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}

		/// <summary>
		/// Orders only by Importe. For example, 150.00 against 200.00 gives a negative result, and
		/// two equal amounts give 0 whatever their dates or types. A null argument yields 1, so
		/// null sorts before any Pago.
		/// </summary>
		public int CompareTo(Pago otro)
		{
			return otro == null ? 1 : Importe.CompareTo(otro.Importe);
		}
	}

	/// <summary>Lista de pagos.</summary>
	public class Pagos : List<Pago>
	{
		public Pagos() { }
		public Pagos(int capacity) : base(capacity) { }
		/// <summary>
		/// Extract appends without clearing, so calling it again adds the new rows after the
		/// existing ones. In both cases the reader is consumed to its end.
		/// </summary>
		public Pagos(DbDataReader reader) { Extract(reader); }
		/// <summary>Agrega todos los renglones.</summary>
		public void Extract(DbDataReader reader) { while (reader.Read()) Add(new Pago(reader)); }
	}

	/// <summary>Pago leído por contrarecibo.</summary>
	public class PagoEx : Pago
	{
		public PagoEx() { }
		/// <summary>
		/// Extract in Pago is not virtual, so this reads exactly the columns of Pago and nothing
		/// more.
		/// </summary>
		public PagoEx(DbDataReader reader) : base(reader) { }
	}

	/// <summary>Lista de pagos por contrarecibo.</summary>
	public class PagosEx : List<PagoEx>
	{
		public PagosEx() { }
		public PagosEx(int capacity) : base(capacity) { }
		/// <summary>
		/// Uses the same row loop as Pagos, but builds PagoEx items, so a PagosEx can be passed
		/// where a List&lt;PagoEx&gt; is needed.
		/// </summary>
		public PagosEx(DbDataReader reader) { Extract(reader); }
		/// <summary>Agrega todos los renglones.</summary>
		public void Extract(DbDataReader reader) { while (reader.Read()) Add(new PagoEx(reader)); }
	}

	/// <summary>Cheque o transferencia de un pago.</summary>
	public class Cheque
	{
		public uint Id { get; set; }
		public uint IdPago { get; set; }
		public uint IdBanco { get; set; }
		public uint IdBancoDestino { get; set; }
		public DateTime Fecha { get; set; }
		public string Folio { get; set; }
		public string Spei { get; set; }
		public string Cuenta { get; set; }
		public string CuentaDestino { get; set; }
		public string Sello { get; set; }
		public string NumeroCertificado { get; set; }
		public string CadenaCDA { get; set; }
		public uint ModificadoPor { get; set; }

		public Cheque() { }
		public Cheque(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdPago = Lector.UInt(reader, "IdPago");
			IdBanco = Lector.UInt(reader, "IdBanco");
			IdBancoDestino = Lector.UInt(reader, "IdBancoDestino");
			Fecha = Lector.Fecha(reader, "Fecha");
			Folio = Lector.Texto(reader, "Folio");
			Spei = Lector.Texto(reader, "Spei");
			Cuenta = Lector.Texto(reader, "Cuenta");
			CuentaDestino = Lector.Texto(reader, "CuentaDestino");
			Sello = Lector.Texto(reader, "Sello");
			NumeroCertificado = Lector.Texto(reader, "NumeroCertificado");
			CadenaCDA = Lector.Texto(reader, "CadenaCDA");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de cheques.</summary>
	public class Cheques : List<Cheque>
	{
		public Cheques() { }
		public Cheques(int capacity) : base(capacity) { }
		/// <summary>
		/// Reads every remaining row directly in the constructor; a reader with no rows leaves the
		/// list empty.
		/// </summary>
		public Cheques(DbDataReader reader) { while (reader.Read()) Add(new Cheque(reader)); }
	}

	/// <summary>Resultado de desaplicar pagos con cheque (sin miembros).</summary>
	public class ChequesPagarDesaplicar
	{
	}

	/// <summary>Saldo a favor de un cliente.</summary>
	public class SaldoAFavor
	{
		public uint Id { get; set; }
		public TipoOrigenSaldoAFavor Origen { get; set; }
		public uint IdOrigen { get; set; }
		public uint IdCliente { get; set; }
		public decimal Importe { get; set; }
		/// <summary>Saldo disponible.</summary>
		public decimal Saldo { get; set; }
		public Logical Devolver { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public SaldoAFavor() { }
		public SaldoAFavor(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			// Origen and Devolver come from the key columns CveOrigen and CveDevolver, and Status
			// from CveStatus. Importe and Saldo are two separate columns, read as stored, with no
			// link between them computed here.
			Origen = Lector.Enumerado<TipoOrigenSaldoAFavor>(reader, "CveOrigen");
			IdOrigen = Lector.UInt(reader, "IdOrigen");
			IdCliente = Lector.UInt(reader, "IdCliente");
			Importe = Lector.Decimal(reader, "Importe");
			Saldo = Lector.Decimal(reader, "Saldo");
			Devolver = Lector.Enumerado<Logical>(reader, "CveDevolver");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de saldos a favor.</summary>
	public class SaldosAFavor : List<SaldoAFavor>
	{
		public SaldosAFavor() { }
		public SaldosAFavor(int capacity) : base(capacity) { }
		public SaldosAFavor(DbDataReader reader) { Extract(reader); }
		/// <summary>Agrega todos los renglones.</summary>
		public void Extract(DbDataReader reader) { while (reader.Read()) Add(new SaldoAFavor(reader)); }
	}

	/// <summary>Contrarecibo de pagos.</summary>
	public class Contrarecibo
	{
		public uint Id { get; set; }
		public DateTime Fecha { get; set; }
		public DateTime FechaPago { get; set; }
		public decimal Importe { get; set; }
		public TipoContrarecibo Tipo { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }
		/// <summary>Pagos que ampara (no es columna).</summary>
		public Pagos Pagos { get; set; }

		public Contrarecibo() { }
		public Contrarecibo(DbDataReader reader) { Extract(reader); }

		/// <summary>
		/// Pagos is not touched, so a contrarecibo read from a row has a null Pagos until assigned.
		/// Importe is read as stored and is not summed from those payments.
		/// </summary>
		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Fecha = Lector.Fecha(reader, "Fecha");
			FechaPago = Lector.Fecha(reader, "FechaPago");
			Importe = Lector.Decimal(reader, "Importe");
			Tipo = Lector.Enumerado<TipoContrarecibo>(reader, "CveTipo");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de contrarecibos.</summary>
	public class Contrarecibos : List<Contrarecibo>
	{
		public Contrarecibos() { }
		public Contrarecibos(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader to its end, adding one Contrarecibo per row.
		/// </summary>
		public Contrarecibos(DbDataReader reader) { while (reader.Read()) Add(new Contrarecibo(reader)); }
	}

	/// <summary>Póliza de seguro de una venta.</summary>
	public class PolizaSeguro
	{
		public uint Id { get; set; }
		public uint IdVenta { get; set; }
		public uint IdFactura { get; set; }
		public string Nombre { get; set; }
		public string SegundoNombre { get; set; }
		public string Paterno { get; set; }
		public string Materno { get; set; }
		public DateTime FechaInicial { get; set; }
		public DateTime FechaFinal { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public PolizaSeguro() { }
		public PolizaSeguro(DbDataReader reader) { Extract(reader); }

		/// <summary>
		/// The four name parts are kept as read, and no full name is composed here. FechaInicial
		/// and FechaFinal are read independently, and their order is not checked.
		/// </summary>
		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdVenta = Lector.UInt(reader, "IdVenta");
			IdFactura = Lector.UInt(reader, "IdFactura");
			Nombre = Lector.Texto(reader, "Nombre");
			SegundoNombre = Lector.Texto(reader, "SegundoNombre");
			Paterno = Lector.Texto(reader, "Paterno");
			Materno = Lector.Texto(reader, "Materno");
			FechaInicial = Lector.Fecha(reader, "FechaInicial");
			FechaFinal = Lector.Fecha(reader, "FechaFinal");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de pólizas de seguro.</summary>
	public class PolizasSeguro : List<PolizaSeguro>
	{
		public PolizasSeguro() { }
		public PolizasSeguro(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader to its end, adding one PolizaSeguro per row.
		/// </summary>
		public PolizasSeguro(DbDataReader reader) { while (reader.Read()) Add(new PolizaSeguro(reader)); }
	}
}
