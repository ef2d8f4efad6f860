using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las formas de crédito (contado, Ultracrédito, bancaria...).
	/// </summary>
	public class DAFormasCredito
	{
		/// <summary>
		/// Obtiene la forma de crédito de una venta; null si no hay.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static FormaCredito ObtenerPorVenta(uint idVenta, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("FormasCredito.ObtenerPorVenta");

			commandToExecute["P_IdVenta"] = idVenta;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new FormaCredito(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene la forma de crédito de la venta a la que pertenece un comprobante; null si no hay.
		/// </summary>
		/// <param name="idComprobante">Identificador único del comprobante.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static FormaCredito ObtenerPorComprobante(uint idComprobante, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("FormasCredito.ObtenerPorComprobante");

			commandToExecute["P_IdComprobante"] = idComprobante;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new FormaCredito(reader);
				}
			}

			return null;
		}
	}
}
