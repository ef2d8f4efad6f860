/*
 * Static data-access methods for payment methods. Each builds a named command from CommandsHelper
 * and runs it through SqlHelper, using a ConnectionWrapper for reads and a TransactionWrapper for
 * writes, over Globales.ConnectionString and the caller's optional connection and transaction.
 * Saves and cancellations reload the record through the by-id read on the wrapper's connection
 * before committing, so callers get the row as the lookup returns it.
 */
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	public class DAMetodosPago
	{
		/// <summary>
		/// Returns a MetodoPago from the first row of the by-id lookup, or null when there is none.
		/// </summary>
		public static Entities.MetodoPago Obtener(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Entities.MetodoPago(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Refreshes the given instance in place via Extract. A false result means no row was found
		/// and Extract was not called.
		/// </summary>
		public static bool ObtenerPorId(Entities.MetodoPago registro, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.ObtenerPorId");

			commandToExecute["P_Id"] = registro.Id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
					{
						registro.Extract(reader);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Lists methods filtered by status only. The pagina and registros values are passed
		/// through to the command as given.
		/// </summary>
		public static Entities.MetodosPago Obtener(Entities.Status status = Entities.Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.Obtener");

			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.MetodosPago(reader);
				}
			}
		}

		/// <summary>
		/// Of the request, only Status is sent; every other field goes unused by this query.
		/// </summary>
		public static Entities.MetodosPago Obtener(Entities.MetodoPago request, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.Obtener");

			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(request.Status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.MetodosPago(reader);
				}
			}
		}

		/// <summary>
		/// Runs the same kind of listing, narrowed to one credit form through P_IdFormaCredito.
		/// </summary>
		public static Entities.MetodosPago ObtenerPorFormaCredito(uint idFormaCredito, Entities.Status status = Entities.Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.ObtenerPorFomaCredito");

			commandToExecute["P_IdFormaCredito"] = idFormaCredito;
			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.MetodosPago(reader);
				}
			}
		}

		/// <summary>
		/// The saved id comes back through P_Id and replaces registro.Id. A nonzero id reloads
		/// registro on the same connection, and the result is true only if that reload finds the
		/// row. With an id of 0 nothing is reloaded and the result is false, yet Commit still runs.
		/// </summary>
		public static bool Guardar(Entities.MetodoPago registro, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_Nombre"] = registro.Nombre;
			// Each boolean flag is sent as the string LogicalHelper produces for it, the same way
			// status is sent through StatusHelper.
			commandToExecute["P_CveGeneraSaldo"] = Entities.LogicalHelper.ToString(registro.GeneraSaldo);
			commandToExecute["P_CveAplicaSaldo"] = Entities.LogicalHelper.ToString(registro.AplicaSaldo);
			commandToExecute["P_CveCheque"] = Entities.LogicalHelper.ToString(registro.EsCheque);
			commandToExecute["P_CveComision"] = Entities.LogicalHelper.ToString(registro.EsComision);
			commandToExecute["P_CveCredito"] = Entities.LogicalHelper.ToString(registro.EsCredito);
			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(registro.Status);
			commandToExecute["P_Usuario"] = registro.ModificadoPor;

			bool resultado = false;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				registro.Id = commandToExecute.GetUInt(tw, "P_Id");

				if (registro.Id != 0)
					resultado = ObtenerPorId(registro, tw.Connection);

				tw.Commit();
			}

			return resultado;
		}

		/// <summary>
		/// Returns the reloaded payment method when the cancel affects at least one row, and null
		/// otherwise. Commit runs either way.
		/// </summary>
		public static Entities.MetodoPago Cancelar(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("MetodosPago.Cancelar");

			commandToExecute["P_Id"] = id;
			commandToExecute["P_Usuario"] = idUsuario;

			Entities.MetodoPago resultado = null;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				if (SqlHelper.ExecuteNonQuery(tw, commandToExecute) > 0)
					resultado = Obtener(id, tw.Connection);

				tw.Commit();
			}

			return resultado;
		}
	}
}
