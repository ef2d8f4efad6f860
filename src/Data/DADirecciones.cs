using System.Data;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las direcciones y de los regímenes fiscales.
	/// </summary>
	public class DADirecciones
	{
		/// <summary>
		/// Obtiene una dirección a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="id">Identificador único de la dirección.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Direccion ObtenerDireccion(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Direcciones.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Direccion(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene una dirección ya capturada como lugar (con su descripción); null si no existe.
		/// </summary>
		/// <param name="id">Identificador único de la dirección.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Lugar ObtenerLugar(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Direcciones.ObtenerLugar");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Lugar(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene la dirección de facturación (la de la sucursal que emite) para el timbrado; null si no existe.
		/// </summary>
		/// <param name="id">Identificador único de la dirección.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Lugar ObtenerDireccionFacturacion(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Direcciones.ObtenerFacturacion");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Lugar(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Inserta (Id 0) o actualiza la dirección y deja en la entidad el identificador guardado.
		/// </summary>
		/// <param name="registro">Dirección a guardar; si es un Lugar, su ModificadoPor se envía como usuario.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <returns>false si la base de datos no devolvió un identificador.</returns>
		public static bool GuardarDireccion(Direccion registro, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Direcciones.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_Calle"] = registro.Calle;
			commandToExecute["P_NumeroExterior"] = registro.NumeroExterior;
			commandToExecute["P_NumeroInterior"] = registro.NumeroInterior;
			commandToExecute["P_Colonia"] = registro.Colonia;
			commandToExecute["P_Municipio"] = registro.Municipio;
			commandToExecute["P_Estado"] = registro.Estado;
			commandToExecute["P_CodigoPostal"] = registro.CodigoPostal;
			commandToExecute["P_Pais"] = registro.Pais;
			commandToExecute["P_Usuario"] = (registro as Lugar)?.ModificadoPor;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				// P_Id comes back as the saved id: the new one for an insert, 0 if nothing was saved.
				registro.Id = commandToExecute.GetUInt(tw, "P_Id");

				tw.Commit();
			}

			return registro.Id != 0;
		}

		/// <summary>
		/// Obtiene los regímenes fiscales con ese identificador, tal como los devuelve la base de datos.
		/// </summary>
		/// <param name="id">Identificador del régimen fiscal.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static DataSet Obtenerregimenesporid(int id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Direcciones.ObtenerRegimenesPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				return SqlHelper.ExecuteDataset(cw, commandToExecute);
			}
		}
	}
}
