using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las políticas de crédito y de sus plazos.
	/// </summary>
	public class DAPoliticasCredito
	{
		/// <summary>
		/// Obtiene una política de crédito a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idPolitica">Identificador único de la política.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static PoliticaCredito Obtener(uint idPolitica, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("PoliticasCredito.ObtenerPorId");

			commandToExecute["P_Id"] = idPolitica;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new PoliticaCredito(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene un plazo a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idPlazo">Identificador único del plazo.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Plazo ObtenerPlazo(uint idPlazo, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Plazos.ObtenerPorId");

			commandToExecute["P_Id"] = idPlazo;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Plazo(reader);
				}
			}

			return null;
		}
	}
}
