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

		/// <summary>
		/// Una sesión de caja abierta por el empleado en sesión, en una caja nueva (con series) de una sucursal nueva.
		/// </summary>
		public static MovimientoCaja Movimiento()
		{
			uint idSucursal = Sucursal();
			Caja(idSucursal);
			return BMCajas.ObtenerSesion(idSucursal);
		}

		/// <summary>
		/// Un cliente nuevo.
		/// </summary>
		public static uint Cliente()
		{
			return Insertar("INSERT INTO Clientes (Nombre) VALUES ('CLIENTE PRUEBA')");
		}

		/// <summary>
		/// Una venta autorizada de hoy, de un cliente nuevo (razón social 1, dirección 1), con una política nueva de la forma
		/// de crédito dada. Sin meses es de contado: BMCajas.GenerarPagos le da un solo pago; con meses, el enganche
		/// y una parcialidad por mes. cveTipo "APA" la hace apartado.
		/// </summary>
		public static uint Venta(uint idSucursal, decimal importe, uint idFormaCredito = 3, uint meses = 0, decimal enganche = 0, string cveTipo = "FIN")
		{
			uint idPlazo = meses == 0 ? 0 : Insertar("INSERT INTO Plazos (CveTipo, Duracion) VALUES ('MES', @p0)", meses);
			uint idPolitica = Insertar("INSERT INTO PoliticasCredito (Nombre, IdFormaCredito, IdPlazo) VALUES ('POLITICA PRUEBA', @p0, @p1)", idFormaCredito, idPlazo);
			decimal subtotal = Math.Round(importe / 1.16m, 2);
			return Insertar("INSERT INTO Ventas (IdCliente, IdRazonSocial, IdDireccion, IdSucursal, IdPolitica, FechaVenta, Subtotal, Impuesto, PorcentajeImpuesto, Importe, Enganche, CveTipo, CveStatus)" +
				" VALUES (@p0, 1, 1, @p1, @p2, CURDATE(), @p3, @p4, 0.16, @p5, @p6, @p7, 'AUT')",
				Cliente(), idSucursal, idPolitica, subtotal, importe - subtotal, importe, enganche, cveTipo);
		}
	}
}
