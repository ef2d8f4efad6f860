// Stand-in for the Zeion data framework (not available): runs a named command on a wrapper's
// connection, inside the connection's open transaction when it has one.
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Zeion.Data
{
	/// <summary>
	/// Ejecución de comandos sobre las envolturas de conexión y de transacción.
	/// </summary>
	public static class SqlHelper
	{
		/// <summary>
		/// Lector de los renglones; quien llama lo cierra y la conexión sigue abierta.
		/// </summary>
		public static DbDataReader ExecuteReader(ConnectionWrapper cw, Command command)
		{
			return command.Preparar(cw.Connection).ExecuteReader();
		}

		/// <summary>
		/// Regresa los renglones afectados.
		/// </summary>
		public static int ExecuteNonQuery(TransactionWrapper tw, Command command)
		{
			return command.Preparar(tw.Connection).ExecuteNonQuery();
		}

		/// <summary>
		/// Regresa los renglones afectados.
		/// </summary>
		public static int ExecuteNonQuery(ConnectionWrapper cw, Command command)
		{
			return command.Preparar(cw.Connection).ExecuteNonQuery();
		}

		/// <summary>
		/// El primer valor del resultado, o null cuando no hay renglón o el valor es nulo.
		/// </summary>
		public static object ExecuteScalar(ConnectionWrapper cw, Command command)
		{
			object valor = command.Preparar(cw.Connection).ExecuteScalar();
			return valor == DBNull.Value ? null : valor;
		}

		/// <summary>
		/// Todos los resultados del comando, una tabla por resultado; nunca null.
		/// </summary>
		public static DataSet ExecuteDataset(ConnectionWrapper cw, Command command)
		{
			DataSet ds = new DataSet();
			using (MySqlDataAdapter adapter = new MySqlDataAdapter(command.Preparar(cw.Connection)))
			{
				adapter.Fill(ds);
			}
			return ds;
		}
	}
}
