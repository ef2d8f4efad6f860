// Stand-in for the Zeion data framework (not available): connection and transaction wrappers.
// A wrapper handed a connection or transaction only borrows it; the owner commits and closes.
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using MySqlConnector;

namespace Zeion.Data.Wrappers
{
	/// <summary>
	/// Conexión abierta: la propia, o la que se le presta.
	/// </summary>
	public class ConnectionWrapper : IDisposable
	{
		private readonly bool propia;

		/// <summary>
		/// Abre su propia conexión.
		/// </summary>
		public ConnectionWrapper(string cs) : this(cs, null)
		{
		}

		/// <summary>
		/// Usa la conexión dada; si es null abre la suya.
		/// </summary>
		public ConnectionWrapper(string cs, DbConnection c)
		{
			propia = c == null;
			Connection = c ?? Abrir(cs);
		}

		/// <summary>
		/// Usa la conexión dada; la transacción de la conexión es la que ya tenga abierta.
		/// </summary>
		public ConnectionWrapper(string cs, DbConnection c, DbTransaction t) : this(cs, c)
		{
		}

		/// <summary>
		/// Conexión abierta.
		/// </summary>
		public DbConnection Connection { get; }

		internal static DbConnection Abrir(string cs)
		{
			MySqlConnection conexion = new MySqlConnection(cs);
			conexion.Open();
			return conexion;
		}

		/// <summary>
		/// Cierra sólo la conexión propia.
		/// </summary>
		public void Dispose()
		{
			if (propia)
				Connection.Dispose();
		}
	}

	/// <summary>
	/// Transacción propia, o prestada de quien la abrió. Commit en la propia confirma y abre otra
	/// en la misma conexión; Dispose deshace lo no confirmado y cierra lo propio.
	/// </summary>
	public class TransactionWrapper : IDisposable
	{
		private static readonly ConditionalWeakTable<DbConnection, DbTransaction> activas = new ConditionalWeakTable<DbConnection, DbTransaction>();

		private readonly bool conexionPropia;
		private readonly bool transaccionPropia;

		/// <summary>
		/// Abre su conexión y su transacción.
		/// </summary>
		public TransactionWrapper(string cs) : this(cs, null, null)
		{
		}

		/// <summary>
		/// Usa la conexión dada y su transacción abierta; abre las que falten.
		/// </summary>
		public TransactionWrapper(string cs, DbConnection c, DbTransaction t)
		{
			conexionPropia = c == null;
			Connection = c ?? ConnectionWrapper.Abrir(cs);
			Transaction = TransaccionActiva(Connection);
			transaccionPropia = Transaction == null;
			if (transaccionPropia)
				Iniciar();
		}

		/// <summary>
		/// Conexión abierta.
		/// </summary>
		public DbConnection Connection { get; }

		/// <summary>
		/// Transacción abierta.
		/// </summary>
		public DbTransaction Transaction { get; private set; }

		/// <summary>
		/// La transacción abierta de la conexión, o null.
		/// </summary>
		internal static DbTransaction TransaccionActiva(DbConnection conexion)
		{
			return activas.TryGetValue(conexion, out DbTransaction transaccion) ? transaccion : null;
		}

		private void Iniciar()
		{
			Transaction = Connection.BeginTransaction();
			activas.AddOrUpdate(Connection, Transaction);
		}

		/// <summary>
		/// Confirma la transacción propia y abre otra; en una prestada no hace nada.
		/// </summary>
		public void Commit()
		{
			if (!transaccionPropia)
				return;
			Transaction.Commit();
			Transaction.Dispose();
			Iniciar();
		}

		/// <summary>
		/// Deshace lo no confirmado de la transacción propia y cierra la conexión propia.
		/// </summary>
		public virtual void Dispose()
		{
			if (transaccionPropia)
			{
				activas.Remove(Connection);
				Transaction.Dispose();
			}
			if (conexionPropia)
				Connection.Dispose();
		}
	}

	/// <summary>
	/// Transacción que confirma al cerrarse.
	/// </summary>
	public class AutoCommitTransactionWrapper : TransactionWrapper
	{
		/// <summary>
		/// Usa la conexión dada y su transacción abierta; abre las que falten.
		/// </summary>
		public AutoCommitTransactionWrapper(string cs, DbConnection c, DbTransaction t) : base(cs, c, t)
		{
		}

		/// <summary>
		/// Confirma y cierra.
		/// </summary>
		public override void Dispose()
		{
			Commit();
			base.Dispose();
		}
	}
}
