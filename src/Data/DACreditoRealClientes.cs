using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de los créditos de Ultracrédito de los clientes (cesiones de crédito).
	/// </summary>
	public class DACreditoRealClientes
	{
		/// <summary>
		/// Obtiene un crédito a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="id">Identificador único del crédito.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static CesionCliente Obtener(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("CreditoRealClientes.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new CesionCliente(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene un crédito a partir de su solicitud (referencia del crédito); null si no existe.
		/// </summary>
		/// <param name="solicitud">Solicitud o referencia del crédito.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static CesionCliente Obtener(string solicitud, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("CreditoRealClientes.ObtenerPorSolicitud");

			commandToExecute["P_Solicitud"] = solicitud;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new CesionCliente(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Inserta (Id 0) o actualiza el crédito y deja en la entidad el identificador guardado.
		/// </summary>
		/// <param name="registro">Crédito a guardar.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <returns>false si la base de datos no devolvió un identificador.</returns>
		public static bool Guardar(CesionCliente registro, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("CreditoRealClientes.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_IdCliente"] = registro.IdCliente;
			commandToExecute["P_IdVenta"] = registro.IdVenta;
			commandToExecute["P_IdComprobante"] = registro.IdComprobante;
			commandToExecute["P_Nombre"] = registro.Nombre;
			commandToExecute["P_Solicitud"] = registro.Solicitud;
			commandToExecute["P_CveTipo"] = Claves.Obtener(registro.Tipo);
			commandToExecute["P_CveCobrarComision"] = LogicalHelper.ToString(registro.CobrarComision);
			commandToExecute["P_CveCobrarRecargo"] = LogicalHelper.ToString(registro.CobrarRecargo);
			commandToExecute["P_CveStatus"] = StatusHelper.ToString(registro.Status);
			commandToExecute["P_Usuario"] = registro.ModificadoPor;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				// P_Id comes back as the saved id: the new one for an insert, 0 if nothing was saved.
				registro.Id = commandToExecute.GetUInt(tw, "P_Id");

				tw.Commit();
			}

			return registro.Id != 0;
		}

		/// <summary>
		/// Guarda el estatus con que el servicio web de CrediErp recibió la factura del crédito de una venta.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="estatus">Estatus a guardar (1: informada).</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void GuardarEstatusWebservice(uint idVenta, int estatus, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("CreditoRealClientes.GuardarEstatusWebservice");

			commandToExecute["P_IdVenta"] = idVenta;
			commandToExecute["P_Estatus"] = estatus;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}
	}
}
