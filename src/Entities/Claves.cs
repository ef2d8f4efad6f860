using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;

namespace Evlatia.Entities
{
	/// <summary>Clave de texto con la que se guarda en la base de datos un valor de enumeración.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ClaveAttribute : Attribute
	{
		/// <summary>Asigna la clave.</summary>
		public ClaveAttribute(string valor) { Valor = valor; }

		/// <summary>Clave guardada en la base de datos.</summary>
		public string Valor { get; }
	}

	/// <summary>Convierte entre valores de enumeración y sus claves de texto ([Clave]).</summary>
	public static class Claves
	{
		/// <summary>Clave del valor; null si el valor no está definido.</summary>
		public static string Obtener<T>(T valor) where T : struct, Enum
		{
			return Mapa<T>.Claves.TryGetValue(valor, out string clave) ? clave : null;
		}

		/// <summary>Valor de la clave (sin distinguir mayúsculas); el valor cero si la clave es nula o vacía.</summary>
		public static T Valor<T>(string clave) where T : struct, Enum
		{
			if (string.IsNullOrWhiteSpace(clave))
				return default(T);
			if (Mapa<T>.Valores.TryGetValue(clave.Trim(), out T valor))
				return valor;
			throw new FormatException(string.Format("Clave desconocida para {0}: '{1}'.", typeof(T).Name, clave));
		}

		/// <summary>Tablas de una enumeración, leídas una sola vez por reflexión.</summary>
		private static class Mapa<T> where T : struct, Enum
		{
			internal static readonly Dictionary<T, string> Claves = new Dictionary<T, string>();
			internal static readonly Dictionary<string, T> Valores = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

			static Mapa()
			{
				foreach (FieldInfo campo in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					T valor = (T)campo.GetValue(null);
					string clave = campo.GetCustomAttribute<ClaveAttribute>().Valor;
					Claves.Add(valor, clave);
					Valores.Add(clave, valor);
				}
			}
		}
	}

	/// <summary>
	/// Lee columnas del renglón actual por nombre; una columna ausente del resultado o nula da el valor por omisión.
	/// </summary>
	internal static class Lector
	{
		private static object Valor(DbDataReader r, string columna)
		{
			for (int i = 0; i < r.FieldCount; i++)
				if (string.Equals(r.GetName(i), columna, StringComparison.OrdinalIgnoreCase))
					return r.IsDBNull(i) ? null : r.GetValue(i);
			return null;
		}

		internal static uint UInt(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v == null ? 0u : Convert.ToUInt32(v, CultureInfo.InvariantCulture);
		}

		internal static int Int(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v == null ? 0 : Convert.ToInt32(v, CultureInfo.InvariantCulture);
		}

		internal static decimal Decimal(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v == null ? 0m : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
		}

		internal static string Texto(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		internal static DateTime Fecha(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v == null ? DateTime.MinValue : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
		}

		internal static bool Bool(DbDataReader r, string columna)
		{
			object v = Valor(r, columna);
			return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
		}

		/// <summary>Enumeración guardada como su clave de texto.</summary>
		internal static T Enumerado<T>(DbDataReader r, string columna) where T : struct, Enum
		{
			return Claves.Valor<T>(Texto(r, columna));
		}
	}
}
