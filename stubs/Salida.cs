// Output folder of the stand-ins for the outside services (stubs/ApalachesFacturas, stubs/TorrevelFacturas):
// the real services cannot be reached here, so what they would receive is written into this folder.
using System;
using System.IO;
using System.Linq;

namespace Stubs
{
	/// <summary>
	/// Carpeta de salida común de los sustitutos: la variable de entorno EVLATIA_SALIDA, si no la carpeta
	/// "evlatia" bajo la carpeta temporal del sistema. Se crea cuando falta.
	/// </summary>
	internal static class Salida
	{
		/// <summary>Ruta de la carpeta de salida (creada si no existe); se lee la variable en cada llamada.</summary>
		internal static string Carpeta
		{
			get
			{
				string carpeta = Environment.GetEnvironmentVariable("EVLATIA_SALIDA");
				if (string.IsNullOrWhiteSpace(carpeta))
					carpeta = Path.Combine(Path.GetTempPath(), "evlatia");
				Directory.CreateDirectory(carpeta);
				return carpeta;
			}
		}

		/// <summary>Subcarpeta de la carpeta de salida (creada si no existe).</summary>
		internal static string Subcarpeta(string nombre)
		{
			string carpeta = Path.Combine(Carpeta, nombre);
			Directory.CreateDirectory(carpeta);
			return carpeta;
		}

		/// <summary>Ruta de un archivo en la carpeta de salida.</summary>
		internal static string Archivo(string nombre)
		{
			return Path.Combine(Carpeta, nombre);
		}

		/// <summary>Texto apto para un nombre de archivo: sin caracteres inválidos ni separadores.</summary>
		internal static string Limpio(string texto)
		{
			char[] invalidos = Path.GetInvalidFileNameChars();
			return new string((texto ?? string.Empty).Trim().Select(c => invalidos.Contains(c) || char.IsWhiteSpace(c) ? '_' : c).ToArray());
		}
	}
}
