/*
 * Maps rows of catalog results to objects: payment methods, cash registers, banks, register
 * sessions, branches and regions. Each entity's Extract reads the reader's current row by column
 * name through Lector, so a missing or null column leaves the property at 0, null or the enum's
 * zero value. A status or flag key that matches no [Clave] key throws FormatException. The list
 * types drain a reader: their reader constructors call Read until it returns false and build one
 * entity per row, so the caller must pass a reader not yet advanced past the rows it wants.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Método de pago (efectivo, cheque, Ultracrédito...).</summary>
	public class MetodoPago
	{
		public uint Id { get; set; }
		public string Nombre { get; set; }
		public string Clave { get; set; }
		public string ClaveSAT { get; set; }
		public Logical GeneraSaldo { get; set; }
		public Logical AplicaSaldo { get; set; }
		public Logical EsCheque { get; set; }
		public Logical EsComision { get; set; }
		public Logical EsCredito { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public MetodoPago() { }
		/// <summary>
		/// Reads only the current row. The caller must already have called Read, because this
		/// constructor never advances the reader.
		/// </summary>
		public MetodoPago(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// Convert.ToUInt32 throws OverflowException if Id holds a negative number. A missing
			// or null Id becomes 0.
			Id = Lector.UInt(reader, "Id");
			Nombre = Lector.Texto(reader, "Nombre");
			Clave = Lector.Texto(reader, "Clave");
			ClaveSAT = Lector.Texto(reader, "ClaveSAT");
			// These flag columns hold text keys, not booleans. Lector.Enumerado trims the text and
			// matches it case-insensitively against Logical's [Clave] keys. A blank or null cell
			// gives Logical's zero value, and a key that matches none throws FormatException.
			GeneraSaldo = Lector.Enumerado<Logical>(reader, "CveGeneraSaldo");
			AplicaSaldo = Lector.Enumerado<Logical>(reader, "CveAplicaSaldo");
			EsCheque = Lector.Enumerado<Logical>(reader, "CveCheque");
			EsComision = Lector.Enumerado<Logical>(reader, "CveComision");
			EsCredito = Lector.Enumerado<Logical>(reader, "CveCredito");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de métodos de pago.</summary>
	public class MetodosPago : List<MetodoPago>
	{
		public MetodosPago() { }
		public MetodosPago(int capacity) : base(capacity) { }
		/// <summary>
		/// Consumes the reader from its current position to the end, adding one MetodoPago per row.
		/// An empty result gives an empty list, and the reader is left exhausted but not closed.
		/// </summary>
		public MetodosPago(DbDataReader reader) { while (reader.Read()) Add(new MetodoPago(reader)); }
	}

	/// <summary>Caja registradora de una sucursal.</summary>
	public class Caja
	{
		public uint Id { get; set; }
		public uint IdSucursal { get; set; }
		public string Serie { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public Caja() { }
		public Caja(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdSucursal = Lector.UInt(reader, "IdSucursal");
			Serie = Lector.Texto(reader, "Serie");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de cajas.</summary>
	public class Cajas : List<Caja>
	{
		public Cajas() { }
		public Cajas(int capacity) : base(capacity) { }
		public Cajas(DbDataReader reader) { while (reader.Read()) Add(new Caja(reader)); }
	}

	/// <summary>Banco.</summary>
	public class Banco
	{
		public uint Id { get; set; }
		public string Nombre { get; set; }
		public Status Status { get; set; }
		public uint ModificadoPor { get; set; }

		public Banco() { }
		public Banco(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Nombre = Lector.Texto(reader, "Nombre");
			Status = Lector.Enumerado<Status>(reader, "CveStatus");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}
	}

	/// <summary>Lista de bancos.</summary>
	public class Bancos : List<Banco>
	{
		public Bancos() { }
		public Bancos(int capacity) : base(capacity) { }
		public Bancos(DbDataReader reader) { while (reader.Read()) Add(new Banco(reader)); }
	}

	/// <summary>Movimiento (sesión) de una caja.</summary>
	public class MovimientoCaja
	{
		public uint Id { get; set; }
		public uint IdCaja { get; set; }
		public uint IdSucursal { get; set; }

		public MovimientoCaja() { }
		public MovimientoCaja(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdCaja = Lector.UInt(reader, "IdCaja");
			IdSucursal = Lector.UInt(reader, "IdSucursal");
		}
	}

	/// <summary>Lista de movimientos de caja.</summary>
	public class MovimientosCaja : List<MovimientoCaja>
	{
		public MovimientosCaja() { }
		public MovimientosCaja(int capacity) : base(capacity) { }
		public MovimientosCaja(DbDataReader reader) { while (reader.Read()) Add(new MovimientoCaja(reader)); }
	}

	/// <summary>Sucursal.</summary>
	public class Sucursal
	{
		public uint Id { get; set; }
		public uint IdRegion { get; set; }
		public uint IdDireccion { get; set; }
		public string Nombre { get; set; }

		public Sucursal() { }
		public Sucursal(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			IdRegion = Lector.UInt(reader, "IdRegion");
			IdDireccion = Lector.UInt(reader, "IdDireccion");
			Nombre = Lector.Texto(reader, "Nombre");
		}
	}

	/// <summary>Región fiscal de las sucursales.</summary>
	public class Region
	{
		/// <summary>Tasa de IVA (p. ej. 0.16).</summary>
		public decimal IVA { get; set; }

		public Region() { }
		public Region(DbDataReader reader) { Extract(reader); }

		public void Extract(DbDataReader reader)
		{
			// A null or absent IVA column gives 0m, so a region read from an incomplete result
			// reports a zero rate instead of failing.
			IVA = Lector.Decimal(reader, "IVA");
		}
	}
}
