// Stand-in for the Zeion data framework (not available): named commands run as MariaDB stored
// procedures through MySqlConnector. The key "Grupo.Nombre" calls the procedure Grupo_Nombre.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Reflection;
using MySqlConnector;
using Zeion.Data;
using Zeion.Data.Wrappers;

namespace Zeion.Data.Commands
{
	/// <summary>
	/// Entrega los comandos por su clave registrada.
	/// </summary>
	public static class CommandsHelper
	{
		/// <summary>
		/// Un comando nuevo para el procedimiento de la clave, con cada punto cambiado por un guion bajo.
		/// </summary>
		public static Command GetCommand(string key)
		{
			return new Command(key.Replace('.', '_'));
		}
	}

	/// <summary>
	/// Comando de un procedimiento almacenado. Los parámetros que no se asignan van como NULL; los
	/// INOUT se leen de regreso en Parameters.
	/// </summary>
	public class Command
	{
		private static readonly ConcurrentDictionary<string, string[]> parametros = new ConcurrentDictionary<string, string[]>();

		private readonly MySqlCommand comando;

		internal Command(string procedimiento)
		{
			comando = new MySqlCommand(procedimiento) { CommandType = CommandType.StoredProcedure };
		}

		/// <summary>
		/// Parámetros asignados hasta ahora.
		/// </summary>
		public DbParameterCollection Parameters
		{
			get { return comando.Parameters; }
		}

		/// <summary>
		/// Asigna un parámetro; lo crea al momento. Un null se envía como NULL.
		/// </summary>
		public object this[string nombre]
		{
			set
			{
				if (comando.Parameters.Contains(nombre))
					comando.Parameters[nombre].Value = value ?? DBNull.Value;
				else
					comando.Parameters.AddWithValue(nombre, value ?? DBNull.Value);
			}
		}

		/// <summary>
		/// Deja el comando listo en la conexión y en su transacción abierta, con todos los parámetros
		/// que declara el procedimiento.
		/// </summary>
		internal MySqlCommand Preparar(DbConnection conexion)
		{
			comando.Connection = (MySqlConnection)conexion;
			comando.Transaction = (MySqlTransaction)TransactionWrapper.TransaccionActiva(conexion);

			foreach (string nombre in parametros.GetOrAdd(comando.CommandText, p => Declarados(comando)))
			{
				if (!comando.Parameters.Contains(nombre))
					comando.Parameters.AddWithValue(nombre, DBNull.Value);
			}

			return comando;
		}

		private static string[] Declarados(MySqlCommand comando)
		{
			using (MySqlCommand consulta = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @nombre AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION", comando.Connection, comando.Transaction))
			{
				consulta.Parameters.AddWithValue("@nombre", comando.CommandText);
				System.Collections.Generic.List<string> nombres = new System.Collections.Generic.List<string>();
				using (MySqlDataReader reader = consulta.ExecuteReader())
				{
					while (reader.Read())
						nombres.Add(reader.GetString(0));
				}
				return nombres.ToArray();
			}
		}

		/// <summary>
		/// Ejecuta el comando en la transacción y regresa el parámetro de salida; 0 cuando viene nulo.
		/// </summary>
		public uint GetUInt(TransactionWrapper tw, string outName)
		{
			Preparar(tw.Connection).ExecuteNonQuery();
			return ComoUInt(comando.Parameters[outName].Value);
		}

		/// <summary>
		/// Regresa el primer valor del resultado; 0 cuando no hay.
		/// </summary>
		public uint GetUInt(string cs, DbConnection c)
		{
			using (ConnectionWrapper cw = new ConnectionWrapper(cs, c))
			{
				return ComoUInt(Preparar(cw.Connection).ExecuteScalar());
			}
		}

		/// <summary>
		/// Igual que GetUInt en su propia transacción (o la del que llama), y confirma.
		/// </summary>
		public uint GetUIntWithCommit(string cs, string outName, DbConnection c, DbTransaction t)
		{
			using (TransactionWrapper tw = new TransactionWrapper(cs, c, t))
			{
				uint resultado = GetUInt(tw, outName);
				tw.Commit();
				return resultado;
			}
		}

		/// <summary>
		/// Ejecuta y confirma; regresa false, sin lanzar, cuando el procedimiento falla.
		/// </summary>
		public bool TryCommit(string cs, DbConnection c, DbTransaction t)
		{
			using (TransactionWrapper tw = new TransactionWrapper(cs, c, t))
			{
				if (!TryCommit(tw))
					return false;
				tw.Commit();
				return true;
			}
		}

		/// <summary>
		/// Ejecuta en la transacción sin confirmar; regresa false cuando el procedimiento falla.
		/// </summary>
		public bool TryCommit(TransactionWrapper tw)
		{
			try
			{
				Preparar(tw.Connection).ExecuteNonQuery();
				return true;
			}
			catch (MySqlException)
			{
				return false;
			}
		}

		/// <summary>
		/// Construye una entidad del tipo dado con el primer renglón; null cuando no hay renglones.
		/// </summary>
		public object GetEntity(string cs, Type t, DbConnection c)
		{
			using (ConnectionWrapper cw = new ConnectionWrapper(cs, c))
			using (DbDataReader reader = Preparar(cw.Connection).ExecuteReader())
			{
				return reader.Read() ? Construir(t, reader) : null;
			}
		}

		/// <summary>
		/// Construye la colección del tipo dado con todos los renglones; nunca null.
		/// </summary>
		public object GetCollection(string cs, Type t, DbConnection c)
		{
			using (ConnectionWrapper cw = new ConnectionWrapper(cs, c))
			{
				return GetCollection(cw, t);
			}
		}

		/// <summary>
		/// Construye la colección del tipo dado con todos los renglones; nunca null.
		/// </summary>
		public object GetCollection(ConnectionWrapper cw, Type t)
		{
			using (DbDataReader reader = Preparar(cw.Connection).ExecuteReader())
			{
				return Construir(t, reader);
			}
		}

		/// <summary>
		/// Llena el registro con el primer renglón; false cuando no hay renglones.
		/// </summary>
		public bool Execute(string cs, object registro, DbConnection c)
		{
			using (ConnectionWrapper cw = new ConnectionWrapper(cs, c))
			using (DbDataReader reader = Preparar(cw.Connection).ExecuteReader())
			{
				if (!reader.Read())
					return false;
				Extraer(registro, reader);
				return true;
			}
		}

		/// <summary>
		/// Regresa el primer valor del resultado como bool; false cuando no hay.
		/// </summary>
		public bool GetBoolean(string cs, DbConnection c)
		{
			using (ConnectionWrapper cw = new ConnectionWrapper(cs, c))
			{
				object valor = Preparar(cw.Connection).ExecuteScalar();
				return valor != null && valor != DBNull.Value && Convert.ToBoolean(valor);
			}
		}

		private static uint ComoUInt(object valor)
		{
			return valor == null || valor == DBNull.Value ? 0 : Convert.ToUInt32(valor);
		}

		private static object Construir(Type t, DbDataReader reader)
		{
			ConstructorInfo constructor = t.GetConstructor(new[] { typeof(DbDataReader) });
			if (constructor != null)
				return constructor.Invoke(new object[] { reader });

			object registro = Activator.CreateInstance(t);
			Extraer(registro, reader);
			return registro;
		}

		private static void Extraer(object registro, DbDataReader reader)
		{
			registro.GetType().GetMethod("Extract", new[] { typeof(DbDataReader) }).Invoke(registro, new object[] { reader });
		}
	}
}
