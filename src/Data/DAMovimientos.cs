/*
 * Static data-access methods for cash register movements. They cover single lookups by branch and
 * user or by id, a filtered listing by dates, ids and status, and validate and close commands.
 * Reads build an entity from the reader inside a ConnectionWrapper. The close methods hand the
 * caller's optional connection and transaction to the Command's own commit helpers.
 */
using System;
using System.Data;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Log;
using Zeion.Data.Wrappers;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	public class DAMovimientos
	{
		/// <summary>
		/// Returns a movement built from the first row of the ObtenerAbierta command for the branch
		/// and user, or null when no row comes back.
		/// </summary>
		public static Entities.MovimientoCaja ObtenerSesion(uint idSucursal, uint idUsuario, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.ObtenerAbierta");

			commandToExecute["P_Id"] = 0;
			commandToExecute["P_IdSucursal"] = idSucursal;
			commandToExecute["P_Usuario"] = idUsuario;
			// P_Id starts at 0 and is marked input-output on the parameter the indexer set above.
			commandToExecute.Parameters["P_Id"].Direction = ParameterDirection.InputOutput;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Entities.MovimientoCaja(reader);
				}
			}

			return null;
		}

		public static Entities.MovimientoCaja Obtener(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Entities.MovimientoCaja(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Status defaults to Abierta and is sent as StatusCajaHelper's string. The dates, ids,
		/// pagina and registros go to the command unchanged.
		/// </summary>
		public static Entities.MovimientosCaja Obtener(DateTime fechaInicial, DateTime fechaFinal, uint idCaja, uint idSucursal, uint idUsuario, Entities.StatusCaja status = Entities.StatusCaja.Abierta, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.Obtener");

			commandToExecute["P_FechaInicial"] = fechaInicial;
			commandToExecute["P_FechaFinal"] = fechaFinal;
			commandToExecute["P_IdCaja"] = idCaja;
			commandToExecute["P_IdSucursal"] = idSucursal;
			commandToExecute["P_IdUsuario"] = idUsuario;
			commandToExecute["P_CveStatus"] = Entities.StatusCajaHelper.ToString(status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.MovimientosCaja(reader);
				}
			}
		}

		/// <summary>
		/// Runs the validate command and returns true once it completes. The affected-row count is
		/// not examined.
		/// </summary>
		public static bool ValidarMovimiento(uint idMovimientoCaja, uint idUsuario, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.Validar");

			commandToExecute["P_IdMovimiento"] = idMovimientoCaja;
			commandToExecute["P_Usuario"] = idUsuario;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				SqlHelper.ExecuteNonQuery(cw, commandToExecute);
			}

			return true;
		}

		public static bool CerrarMovimiento(uint idMovimiento, uint idCaja, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.Cerrar");

			commandToExecute["P_IdMovimiento"] = idMovimiento;
			commandToExecute["P_IdCaja"] = idCaja;
			commandToExecute["P_Usuario"] = idUsuario;

			// GetUIntWithCommit reads P_IdMovimiento back from the command. A value of 0 gives
			// false, and any other id gives true.
			return commandToExecute.GetUIntWithCommit(Globales.ConnectionString, "P_IdMovimiento", conexion, transaccion) != 0;
		}

		/// <summary>
		/// Runs CerrarTodos for the user, and the result is TryCommit's boolean.
		/// </summary>
		public static bool CerrarMovimientos(uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MovimientosCaja.CerrarTodos");

			commandToExecute["P_Usuario"] = idUsuario;

			return commandToExecute.TryCommit(Globales.ConnectionString, conexion, transaccion);
		}
	}
}
