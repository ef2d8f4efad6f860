using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las sucursales.
	/// </summary>
	public class DASucursales
	{
		/// <summary>
		/// Obtiene una sucursal a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idSucursal">Identificador único de la sucursal.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Sucursal ObtenerSucursal(uint idSucursal, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Sucursales.ObtenerPorId");

			commandToExecute["P_Id"] = idSucursal;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Sucursal(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene la sucursal de una venta; null si no hay.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Sucursal ObtenerSucursalPorVenta(uint idVenta, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Sucursales.ObtenerPorVenta");

			commandToExecute["P_IdVenta"] = idVenta;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Sucursal(reader);
				}
			}

			return null;
		}
	}
}
