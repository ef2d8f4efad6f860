using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las regiones, que dan la tasa de IVA de sus sucursales.
	/// </summary>
	public class DARegiones
	{
		/// <summary>
		/// Obtiene una región a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idRegion">Identificador único de la región.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Region ObtenerRegion(uint idRegion, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Regiones.ObtenerPorId");

			commandToExecute["P_Id"] = idRegion;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Region(reader);
				}
			}

			return null;
		}
	}
}
