using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las razones sociales (nombre fiscal y RFC) y de sus direcciones.
	/// </summary>
	public class DARazonesSociales
	{
		/// <summary>
		/// Obtiene una razón social a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="id">Identificador único de la razón social.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static RazonSocial Obtener(uint id, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.ObtenerPorId");

			commandToExecute["P_Id"] = id;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new RazonSocial(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene las razones sociales con un RFC, la última registrada primero; lista vacía si no hay.
		/// </summary>
		/// <param name="rfc">RFC buscado.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static RazonesSociales Obtener(string rfc, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.ObtenerPorRFC");

			commandToExecute["P_RFC"] = rfc;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					return new RazonesSociales(reader);
				}
			}
		}

		/// <summary>
		/// Indica si el RFC es genérico (p. ej. XAXX010101000, público en general).
		/// </summary>
		/// <param name="rfc">RFC a revisar.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static bool EsGenerico(string rfc, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.EsGenerico");

			commandToExecute["P_RFC"] = rfc;

			return commandToExecute.GetBoolean(Globales.ConnectionString, conexion);
		}

		/// <summary>
		/// Inserta (Id 0) o actualiza la razón social y deja en la entidad el identificador guardado.
		/// </summary>
		/// <param name="registro">Razón social a guardar.</param>
		/// <param name="regimenFiscal">Clave del régimen fiscal.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <returns>false si la base de datos no devolvió un identificador.</returns>
		public static bool Guardar(RazonSocial registro, uint regimenFiscal, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_RFC"] = registro.RFC;
			commandToExecute["P_Nombre"] = registro.Nombre;
			commandToExecute["P_RegimenFiscal"] = regimenFiscal;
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
		/// Liga una dirección, con su descripción, a la razón social.
		/// </summary>
		/// <param name="idRazonSocial">Identificador único de la razón social.</param>
		/// <param name="idDireccion">Identificador único de la dirección.</param>
		/// <param name="descripcion">Descripción del lugar.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void AsignarDireccion(uint idRazonSocial, uint idDireccion, string descripcion, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.AsignarDireccion");

			commandToExecute["P_IdRazonSocial"] = idRazonSocial;
			commandToExecute["P_IdDireccion"] = idDireccion;
			commandToExecute["P_Descripcion"] = descripcion;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}

		/// <summary>
		/// Obtiene el lugar (dirección con su descripción) de la razón social para esa dirección; null si no está ligada.
		/// </summary>
		/// <param name="idRazonSocial">Identificador único de la razón social.</param>
		/// <param name="idDireccion">Identificador único de la dirección.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Lugar ObtenerLugar(uint idRazonSocial, uint idDireccion, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("RazonesSociales.ObtenerLugar");

			commandToExecute["P_IdRazonSocial"] = idRazonSocial;
			commandToExecute["P_IdDireccion"] = idDireccion;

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
	}
}
