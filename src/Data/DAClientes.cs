using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de los clientes.
	/// </summary>
	public class DAClientes
	{
		/// <summary>
		/// Obtiene un cliente a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idCliente">Identificador único del cliente.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Cliente Obtener(uint idCliente, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Clientes.ObtenerPorId");

			commandToExecute["P_Id"] = idCliente;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Cliente(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Liga una razón social al cliente.
		/// </summary>
		/// <param name="idCliente">Identificador único del cliente.</param>
		/// <param name="idRazonSocial">Identificador único de la razón social.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void AsignarRazonSocial(uint idCliente, uint idRazonSocial, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Clientes.AsignarRazonSocial");

			commandToExecute["P_IdCliente"] = idCliente;
			commandToExecute["P_IdRazonSocial"] = idRazonSocial;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}

		/// <summary>
		/// Guarda desde la caja el correo del cliente y los tres datos que la caja captura con él.
		/// </summary>
		/// <param name="idCliente">Identificador único del cliente.</param>
		/// <param name="email">Correo electrónico.</param>
		/// <param name="t1">Primer dato capturado con el correo.</param>
		/// <param name="t2">Segundo dato capturado con el correo.</param>
		/// <param name="t3">Tercer dato capturado con el correo.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void Guardardesdecaja(uint idCliente, string email, string t1, string t2, string t3, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Clientes.GuardarDesdeCaja");

			commandToExecute["P_IdCliente"] = idCliente;
			commandToExecute["P_Email"] = email;
			commandToExecute["P_T1"] = t1;
			commandToExecute["P_T2"] = t2;
			commandToExecute["P_T3"] = t3;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}
	}
}
