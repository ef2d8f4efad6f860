using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las autorizaciones que una venta tiene pendientes.
	/// </summary>
	public class DAAutorizaciones
	{
		/// <summary>
		/// Obtiene las autorizaciones pendientes de una venta; lista vacía si no hay.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Autorizaciones ObtenerPorVenta(uint idVenta, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Autorizaciones.ObtenerPorVenta");

			commandToExecute["P_IdVenta"] = idVenta;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Autorizaciones(reader);
				}
			}
		}
	}
}
