/*
 * Maps sales-related rows into objects: Venta with its amounts, flags and foreign ids, Cliente
 * with only a prospect id, RazonSocial and Autorizacion. The list classes call Read until it
 * returns false and add one object per row. The single-row constructors call Extract on the
 * current row and never advance the reader themselves. DetalleVenta has no reader constructor and
 * is filled in code.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Venta.</summary>
	public class Venta
	{
		public uint Id { get; set; }
		public StatusVenta Status { get; set; }
		public TipoVenta Tipo { get; set; }
		public decimal Saldo { get; set; }
		public decimal Importe { get; set; }
		public decimal Impuesto { get; set; }
		public decimal Subtotal { get; set; }
		public decimal PorcentajeImpuesto { get; set; }
		public decimal Descuento { get; set; }
		public decimal Enganche { get; set; }
		/// <summary>
		/// Finalizado, Cobrada and Facturada are Logical values (No/Si) rather than bool, read from
		/// the key columns CveFinalizado, CveCobrada and CveFacturada.
		/// </summary>
		public Logical Finalizado { get; set; }
		public Logical Cobrada { get; set; }
		public Logical Facturada { get; set; }
		public DateTime FechaVenta { get; set; }
		public uint IdCliente { get; set; }
		public uint IdDireccion { get; set; }
		public uint IdRazonSocial { get; set; }
		public uint IdSucursal { get; set; }
		public uint IdVendedor { get; set; }
		public uint IdPolitica { get; set; }
		public string NombreCliente { get; set; }
		public uint ModificadoPor { get; set; }

		public Venta() { }
		public Venta(DbDataReader reader) { Extract(reader); }

		/// <summary>
		/// Reads each property from the column of the same name, except Status, Tipo and the three
		/// Logical flags, which come from key columns prefixed with Cve. Amounts are read as
		/// stored; none of them, such as Importe from Subtotal plus Impuesto, is recomputed here.
		/// </summary>
		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Status = Lector.Enumerado<StatusVenta>(reader, "CveStatus");
			Tipo = Lector.Enumerado<TipoVenta>(reader, "CveTipo");
			Saldo = Lector.Decimal(reader, "Saldo");
			Importe = Lector.Decimal(reader, "Importe");
			Impuesto = Lector.Decimal(reader, "Impuesto");
			Subtotal = Lector.Decimal(reader, "Subtotal");
			PorcentajeImpuesto = Lector.Decimal(reader, "PorcentajeImpuesto");
			Descuento = Lector.Decimal(reader, "Descuento");
			Enganche = Lector.Decimal(reader, "Enganche");
			Finalizado = Lector.Enumerado<Logical>(reader, "CveFinalizado");
			Cobrada = Lector.Enumerado<Logical>(reader, "CveCobrada");
			Facturada = Lector.Enumerado<Logical>(reader, "CveFacturada");
			FechaVenta = Lector.Fecha(reader, "FechaVenta");
			IdCliente = Lector.UInt(reader, "IdCliente");
			IdDireccion = Lector.UInt(reader, "IdDireccion");
			IdRazonSocial = Lector.UInt(reader, "IdRazonSocial");
			IdSucursal = Lector.UInt(reader, "IdSucursal");
			IdVendedor = Lector.UInt(reader, "IdVendedor");
			IdPolitica = Lector.UInt(reader, "IdPolitica");
			NombreCliente = Lector.Texto(reader, "NombreCliente");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de ventas.</summary>
	public class Ventas : List<Venta>
	{
		public Ventas() { }
		public Ventas(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader to its end, one Venta per row; a reader with no rows leaves the list
		/// empty.
		/// </summary>
		public Ventas(DbDataReader reader) { while (reader.Read()) Add(new Venta(reader)); }
	}

	/// <summary>Renglón de una venta (se arma en código y se guarda).</summary>
	public class DetalleVenta
	{
		/// <summary>
		/// Nothing here reads from a DbDataReader, so every property keeps its default (0, null or
		/// the first enum member) until the caller assigns it.
		/// </summary>
		public uint Id { get; set; }
		public uint IdVenta { get; set; }
		public uint IdArticulo { get; set; }
		public uint IdDescuento { get; set; }
		/// <summary>
		/// Cantidad and Cancelados are uint, so neither can hold a negative count.
		/// </summary>
		public uint Cantidad { get; set; }
		public uint Cancelados { get; set; }
		public decimal Descuento { get; set; }
		public decimal Importe { get; set; }
		public decimal Impuesto { get; set; }
		public decimal PrecioUnitario { get; set; }
		public decimal PrecioPolitica { get; set; }
		public OrigenPrecio OrigenPrecio { get; set; }
		public Status Status { get; set; }
		public TipoArticulo Tipo { get; set; }
		public TipoEntrega TipoEngrega { get; set; }
		public uint ModificadoPor { get; set; }
	}

	/// <summary>Cliente.</summary>
	public class Cliente
	{
		/// <summary>Id del prospecto en CrediErp.</summary>
		public int idprospecto { get; set; }

		public Cliente() { }
		public Cliente(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// Reads idprospecto as a signed int, unlike the uint ids elsewhere in this file. It is
			// the only column read for a Cliente.
			idprospecto = Lector.Int(reader, "idprospecto");
		}
	}

	/// <summary>Razón social (datos fiscales) de un cliente.</summary>
	public class RazonSocial
	{
		public uint Id { get; set; }
		public string RFC { get; set; }
		public string Nombre { get; set; }
		public uint ModificadoPor { get; set; }

		public RazonSocial() { }
		public RazonSocial(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			RFC = Lector.Texto(reader, "RFC");
			Nombre = Lector.Texto(reader, "Nombre");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de razones sociales.</summary>
	public class RazonesSociales : List<RazonSocial>
	{
		public RazonesSociales() { }
		public RazonesSociales(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader to its end, one RazonSocial per row.
		/// </summary>
		public RazonesSociales(DbDataReader reader) { while (reader.Read()) Add(new RazonSocial(reader)); }
	}

	/// <summary>Autorización pendiente de una venta.</summary>
	public class Autorizacion
	{
		public string Descripcion { get; set; }

		public Autorizacion() { }
		public Autorizacion(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// Only the description column is read, so an Autorizacion carries no id or status of
			// its own.
			Descripcion = Lector.Texto(reader, "Descripcion");
		}
	}

	/// <summary>Lista de autorizaciones.</summary>
	public class Autorizaciones : List<Autorizacion>
	{
		public Autorizaciones() { }
		public Autorizaciones(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader to its end, one Autorizacion per row; no rows leave the list empty.
		/// </summary>
		public Autorizaciones(DbDataReader reader) { while (reader.Read()) Add(new Autorizacion(reader)); }
	}
}
