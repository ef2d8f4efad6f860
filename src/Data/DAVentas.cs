using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	/// <summary>
	/// Acceso a datos de las ventas y de sus renglones.
	/// </summary>
	public class DAVentas
	{
		/// <summary>
		/// Obtiene una venta a partir de su identificador; null si no existe.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="conDetalle">No se usa: los renglones de la venta no se cargan (los llamadores pasan false).</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Venta ObtenerVenta(uint idVenta, bool conDetalle, DbConnection conexion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Ventas.ObtenerPorId");

			commandToExecute["P_Id"] = idVenta;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Venta(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene la venta financiada con un crédito de Ultracrédito de cliente, en cualquier estado; null si no hay.
		/// </summary>
		/// <param name="idCredito">Identificador único del crédito del cliente (CesionCliente).</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="conDetalle">No se usa: los renglones de la venta no se cargan.</param>
		public static Venta ObtenerVentaPorUltracredito(uint idCredito, DbConnection conexion = null, bool conDetalle = false)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Ventas.ObtenerPorUltracredito");

			commandToExecute["P_IdCredito"] = idCredito;

			using (ConnectionWrapper cw = new ConnectionWrapper(Globales.ConnectionString, conexion))
			{
				using (DbDataReader reader = SqlHelper.ExecuteReader(cw, commandToExecute))
				{
					if (reader.Read())
						return new Venta(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// Obtiene el encabezado de una venta (sin renglones); null si no existe.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static Venta ObtenerHeaderVenta(uint idVenta, DbConnection conexion = null)
		{
			// The header is the same row that ObtenerVenta reads.
			return ObtenerVenta(idVenta, false, conexion);
		}

		/// <summary>
		/// Inserta (Id 0) o actualiza el encabezado de la venta y deja en la entidad el identificador guardado.
		/// </summary>
		/// <param name="registro">Venta a guardar.</param>
		/// <param name="conDetalle">No se usa: los renglones se guardan con GuardarDetalle.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <returns>false si la base de datos no devolvió un identificador.</returns>
		public static bool GuardarVenta(Venta registro, bool conDetalle, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Ventas.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_IdCliente"] = registro.IdCliente;
			commandToExecute["P_IdRazonSocial"] = registro.IdRazonSocial;
			commandToExecute["P_IdDireccion"] = registro.IdDireccion;
			commandToExecute["P_IdSucursal"] = registro.IdSucursal;
			commandToExecute["P_IdVendedor"] = registro.IdVendedor;
			commandToExecute["P_IdPolitica"] = registro.IdPolitica;
			commandToExecute["P_FechaVenta"] = registro.FechaVenta;
			commandToExecute["P_Subtotal"] = registro.Subtotal;
			commandToExecute["P_Impuesto"] = registro.Impuesto;
			commandToExecute["P_PorcentajeImpuesto"] = registro.PorcentajeImpuesto;
			commandToExecute["P_Importe"] = registro.Importe;
			commandToExecute["P_Descuento"] = registro.Descuento;
			commandToExecute["P_Enganche"] = registro.Enganche;
			commandToExecute["P_Saldo"] = registro.Saldo;
			commandToExecute["P_CveTipo"] = Claves.Obtener(registro.Tipo);
			commandToExecute["P_CveStatus"] = Claves.Obtener(registro.Status);
			commandToExecute["P_CveCobrada"] = LogicalHelper.ToString(registro.Cobrada);
			commandToExecute["P_CveFacturada"] = LogicalHelper.ToString(registro.Facturada);
			commandToExecute["P_CveFinalizado"] = LogicalHelper.ToString(registro.Finalizado);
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
		/// Inserta (Id 0) o actualiza un renglón de una venta (IdVenta ya asignado) y deja en la entidad el identificador guardado.
		/// </summary>
		/// <param name="registro">Renglón a guardar.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <returns>false si la base de datos no devolvió un identificador.</returns>
		public static bool GuardarDetalle(DetalleVenta registro, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("VentasDetalle.Guardar");

			commandToExecute["P_Id"] = registro.Id;
			commandToExecute["P_IdVenta"] = registro.IdVenta;
			commandToExecute["P_IdArticulo"] = registro.IdArticulo;
			commandToExecute["P_IdDescuento"] = registro.IdDescuento;
			commandToExecute["P_Cantidad"] = registro.Cantidad;
			commandToExecute["P_Cancelados"] = registro.Cancelados;
			commandToExecute["P_PrecioUnitario"] = registro.PrecioUnitario;
			commandToExecute["P_PrecioPolitica"] = registro.PrecioPolitica;
			commandToExecute["P_Descuento"] = registro.Descuento;
			commandToExecute["P_Impuesto"] = registro.Impuesto;
			commandToExecute["P_Importe"] = registro.Importe;
			commandToExecute["P_CveOrigenPrecio"] = Claves.Obtener(registro.OrigenPrecio);
			commandToExecute["P_CveTipo"] = Claves.Obtener(registro.Tipo);
			commandToExecute["P_CveTipoEngrega"] = Claves.Obtener(registro.TipoEngrega);
			commandToExecute["P_CveStatus"] = StatusHelper.ToString(registro.Status);
			commandToExecute["P_Usuario"] = registro.ModificadoPor;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				registro.Id = commandToExecute.GetUInt(tw, "P_Id");

				tw.Commit();
			}

			return registro.Id != 0;
		}

		/// <summary>
		/// Procesa la venta; el procedimiento puede cambiar su estado (Pagada, o pendiente de autorizaciones).
		/// Un error de la base de datos se lanza como excepción.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta.</param>
		/// <param name="idUsuario">Identificador único del usuario que realiza la operación.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void ProcesarVenta(uint idVenta, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Ventas.Procesar");

			commandToExecute["P_IdVenta"] = idVenta;
			commandToExecute["P_Usuario"] = idUsuario;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}

		/// <summary>
		/// Último paso de la facturación de comisiones, con el comprobante y sus comisiones ya ligados.
		/// Un error de la base de datos se lanza como excepción.
		/// </summary>
		/// <param name="idVenta">Identificador único de la venta de comisiones.</param>
		/// <param name="idUsuario">Identificador único del usuario que realiza la operación.</param>
		/// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
		/// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
		public static void FinalizarComisiones(uint idVenta, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
		{
			Command commandToExecute = CommandsHelper.GetCommand("Ventas.FinalizarComisiones");

			commandToExecute["P_IdVenta"] = idVenta;
			commandToExecute["P_Usuario"] = idUsuario;

			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
			{
				SqlHelper.ExecuteNonQuery(tw, commandToExecute);

				tw.Commit();
			}
		}
	}
}
