/*
 * Static data-access methods for cash register records. Each builds a named command through
 * CommandsHelper, fills its P_ parameters, and runs it via SqlHelper. Reads run inside a
 * ConnectionWrapper and writes inside a TransactionWrapper, both built from
 * Globales.ConnectionString plus the caller's optional connection and transaction. Writes reload
 * the affected record through the read methods on the wrapper's connection before committing.
 */
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Zeion.Log;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	public class DACajas
	{
		/// <summary>
		/// Builds a Caja from the first row of the by-id lookup, or returns null when no row comes
		/// back.
		/// </summary>
		public static Entities.Caja Obtener(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Entities.Caja(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Runs the same lookup as Obtener(uint), but fills the given instance through Extract.
		/// Returns false without calling Extract when no row is found; Guardar relies on this to
		/// refresh the saved record.
		/// </summary>
		public static bool ObtenerPorId(Entities.Caja registro, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.ObtenerPorId");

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
		/// Filters by branch, invoice series and status, with status sent as StatusHelper's string.
		/// The pagina and registros values go to the command unchanged.
		/// </summary>
		public static Entities.Cajas Obtener(uint idSucursal, string serie, Entities.Status status = Entities.Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.Obtener");

			commandToExecute["P_IdSucursal"] = idSucursal;
			commandToExecute["P_SerieFactura"] = serie;
			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.Cajas(reader);
				}
			}
		}

		/// <summary>
		/// Runs the same query, taking only IdSucursal, Serie and Status from the request.
		/// </summary>
		public static Entities.Cajas Obtener(Entities.Caja request, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.Obtener");

			commandToExecute["P_IdSucursal"] = request.IdSucursal;
			commandToExecute["P_SerieFactura"] = request.Serie;
			commandToExecute["P_CveStatus"] = Entities.StatusHelper.ToString(request.Status);
			commandToExecute["P_Pagina"] = pagina;
			commandToExecute["P_Registros"] = registros;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new Entities.Cajas(reader);
				}
			}
		}

		/// <summary>
		/// The command returns the record id through P_Id, which overwrites registro.Id. A nonzero
		/// id reloads registro on the same connection, and the result is whether that reload found
		/// the row. An id of 0 skips the reload and returns false. Commit runs either way.
		/// </summary>
		public static bool Guardar(Entities.Caja registro, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_IdSucursal"] = registro.IdSucursal;
			commandToExecute["P_SerieFactura"] = registro.Serie;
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
		/// Returns the reloaded record only when the cancel reports at least one affected row, and
		/// null otherwise. The commit runs in both cases.
		/// </summary>
		public static Entities.Caja Cancelar(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.Cancelar");

			commandToExecute["P_Id"] = id;
			commandToExecute["P_Usuario"] = idUsuario;

			Entities.Caja resultado = null;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				if (SqlHelper.ExecuteNonQuery(tw, commandToExecute) > 0)
					resultado = Obtener(id, tw.Connection);

				tw.Commit();
			}

			return resultado;
		}

		public static bool CancelarPorSucursal(uint idSucursal, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.CancelarPorSucursal");

			commandToExecute["P_IdSucursal"] = idSucursal;
			commandToExecute["P_Usuario"] = idUsuario;

			// The boolean comes straight from TryCommit with the caller's connection and
			// transaction.
			return commandToExecute.TryCommit(Globales.ConnectionString,conexion, transaccion);
		}

		public static string ObtenerSerie(uint idCaja, TipoComprobante tipo, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Cajas.ObtenerSerie");

			commandToExecute["P_IdCaja"] = idCaja;
			commandToExecute["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				// The as cast gives null whenever the scalar is not a string, such as a database
				// null.
				return SqlHelper.ExecuteScalar(cw, commandToExecute) as string;
			}
		}
	}
}
