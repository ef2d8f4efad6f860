/*
 * Maps a postal address row from a DbDataReader into Direccion, and Lugar adds a description and
 * the modifier's id on top of it. Reading goes through the virtual Extract, so a Lugar built from
 * a reader fills the nine address columns and its own two in one call. The reader must already be
 * on a row. A Lugar can also be copied from a plain Direccion and compared field by field with
 * another Lugar.
 */
using System;
using System.Data.Common;

namespace Evlatia.Entities
{
	/// <summary>Dirección postal.</summary>
	public class Direccion
	{
		public uint Id { get; set; }
		public string Calle { get; set; }
		public string NumeroExterior { get; set; }
		public string NumeroInterior { get; set; }
		public string Colonia { get; set; }
		public string Municipio { get; set; }
		public string Estado { get; set; }
		public string CodigoPostal { get; set; }
		public string Pais { get; set; }

		public Direccion() { }
		/// <summary>
		/// Extract is virtual and is called from this constructor. For a Lugar the override runs
		/// here, so it also reads Descripcion and ModificadoPor.
		/// </summary>
		public Direccion(DbDataReader reader) { Extract(reader); }

		public virtual void Extract(DbDataReader reader)
		{
			Id = Lector.UInt(reader, "Id");
			Calle = Lector.Texto(reader, "Calle");
			NumeroExterior = Lector.Texto(reader, "NumeroExterior");
			NumeroInterior = Lector.Texto(reader, "NumeroInterior");
			Colonia = Lector.Texto(reader, "Colonia");
			Municipio = Lector.Texto(reader, "Municipio");
			Estado = Lector.Texto(reader, "Estado");
			CodigoPostal = Lector.Texto(reader, "CodigoPostal");
			Pais = Lector.Texto(reader, "Pais");
		}
	}

	/// <summary>Dirección con descripción (lugar de una razón social o sucursal).</summary>
	public class Lugar : Direccion
	{
		public string Descripcion { get; set; }
		public uint ModificadoPor { get; set; }

		public Lugar() { }
		public Lugar(DbDataReader reader) : base(reader) { }

		/// <summary>Copia los datos de la dirección; con null queda vacío.</summary>
		public Lugar(Direccion direccion)
		{
			// With null, every property keeps its default: Id 0 and null strings.
			if (direccion == null)
				return;
			// Descripcion and ModificadoPor are not copied, so the copy has a null description and
			// ModificadoPor 0.
			Id = direccion.Id;
			Calle = direccion.Calle;
			NumeroExterior = direccion.NumeroExterior;
			NumeroInterior = direccion.NumeroInterior;
			Colonia = direccion.Colonia;
			Municipio = direccion.Municipio;
			Estado = direccion.Estado;
			CodigoPostal = direccion.CodigoPostal;
			Pais = direccion.Pais;
		}

		public override void Extract(DbDataReader reader)
		{
			// The base columns are read first, then the two of Lugar.
			base.Extract(reader);
			Descripcion = Lector.Texto(reader, "Descripcion");
			ModificadoPor = Lector.UInt(reader, "ModificadoPor");
		}

		/// <summary>Indica si el otro lugar tiene la misma dirección (sin Id ni descripción; sin distinguir mayúsculas ni espacios en los extremos). Con null es false.</summary>
		public bool EsEquivalente(Lugar otro)
		{
			return otro != null && Igual(Calle, otro.Calle) && Igual(NumeroExterior, otro.NumeroExterior)
				&& Igual(NumeroInterior, otro.NumeroInterior) && Igual(Colonia, otro.Colonia) && Igual(Municipio, otro.Municipio)
				&& Igual(Estado, otro.Estado) && Igual(CodigoPostal, otro.CodigoPostal) && Igual(Pais, otro.Pais);
		}

		private static bool Igual(string a, string b)
		{
			// Null counts as empty, and both sides are trimmed before an ordinal case-insensitive
			// compare. So " Centro " equals "CENTRO", and null equals "" or "  ".
			return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
