using System;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using MySqlConnector;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Filas de prueba de las tablas que ningún trabajo de BMCajas escribe (sucursales, series, ventas...).
	/// </summary>
	public static class Bd
	{
		/// <summary>
		/// Ejecuta la sentencia con los valores como @p0, @p1...; regresa el último id insertado.
		/// </summary>
		public static uint Insertar(string sql, params object[] valores)
		{
			using (MySqlConnection conexion = new MySqlConnection(Globales.ConnectionString))
			using (MySqlCommand comando = new MySqlCommand(sql, conexion))
			{
				for (int i = 0; i < valores.Length; i++)
					comando.Parameters.AddWithValue("@p" + i, valores[i]);
				conexion.Open();
				comando.ExecuteNonQuery();
				return (uint)comando.LastInsertedId;
			}
		}

		/// <summary>
		/// Primer valor de la consulta.
		/// </summary>
		public static object Valor(string sql, params object[] valores)
		{
			using (MySqlConnection conexion = new MySqlConnection(Globales.ConnectionString))
			using (MySqlCommand comando = new MySqlCommand(sql, conexion))
			{
				for (int i = 0; i < valores.Length; i++)
					comando.Parameters.AddWithValue("@p" + i, valores[i]);
				conexion.Open();
				return comando.ExecuteScalar();
			}
		}

		/// <summary>
		/// Una sucursal nueva en la región 1 (IVA 16 %).
		/// </summary>
		public static uint Sucursal()
		{
			return Insertar("INSERT INTO Sucursales (Nombre, IdRegion, IdDireccion) VALUES ('SUCURSAL PRUEBA', 1, 1)");
		}

		/// <summary>
		/// Una caja activa nueva con serie de factura y series de remisión, ingreso y egreso.
		/// </summary>
		public static Caja Caja(uint idSucursal)
		{
			Caja caja = new Caja { IdSucursal = idSucursal, Serie = "F" + idSucursal, Status = Status.Activo };
			BMCajas.GuardarCaja(caja);
			foreach (string tipo in new[] { "REM", "ING", "EGR" })
				Insertar("INSERT INTO CajasSeries (IdCaja, CveTipo, Serie) VALUES (@p0, @p1, @p2)", caja.Id, tipo, tipo.Substring(0, 1) + caja.Id);
			return caja;
		}

		/// <summary>
		/// Un empleado nuevo con sólo los permisos dados.
		/// </summary>
		public static uint Empleado(params string[] permisos)
		{
			uint id = Insertar("INSERT INTO Empleados (Nombre) VALUES ('EMPLEADO PRUEBA')");
			foreach (string permiso in permisos)
				Insertar("INSERT INTO EmpleadosPermisos (IdEmpleado, CvePermiso) VALUES (@p0, @p1)", id, permiso);
			return id;
		}
	}
}
