/*
 * xUnit tests that drive BMCajas through cajas and their invoice series, banks, cheques, and the
 * opening, validation and closing of a caja session. Each test sets up its rows first, calls
 * BMCajas, then checks the result through BMCajas readers or SQL passed to Bd.Valor.
 * SesionSinPermisoSeRechaza sets Sesion.IdEmpleado before calling, so the permission check runs
 * against an employee holding a single privilege.
 */
using System;
using Evlatia.DataLibrary.Seguridad;
using Evlatia.Entities;
using Xunit;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Cajas y series, bancos, cheques y la sesión de caja.
	/// </summary>
	public class CajasTests : ConSesion
	{
		[Fact]
		public void CajasYSeries()
		{
			uint idSucursal = Bd.Sucursal();
			Caja caja = Bd.Caja(idSucursal);

			Assert.NotEqual(0u, caja.Id);
			// The Factura series is "F" plus the sucursal id and the Ingreso series is "I" plus
			// the caja id, so sucursal 7 with caja 12 gives F7 and I12. NotaCredito has no series
			// and yields null.
			Assert.Equal("F" + idSucursal, BMCajas.ObtenerCaja(caja.Id).Serie);
			Assert.Equal(caja.Id, Assert.Single(BMCajas.ObtenerCajas(idSucursal, null)).Id);
			Assert.Equal("F" + idSucursal, BMCajas.ObtenerSerie(caja.Id, TipoComprobante.Factura));
			Assert.Equal("I" + caja.Id, BMCajas.ObtenerSerie(caja.Id, TipoComprobante.Ingreso));
			Assert.Null(BMCajas.ObtenerSerie(caja.Id, TipoComprobante.NotaCredito));

			// An id that matches no caja goes in beside the real one. The result holds only the
			// one cancelled caja, and ObtenerCajas stops listing it.
			Cajas canceladas = BMCajas.CancelarCajas(new[] { 999999u, caja.Id });
			Assert.Equal(Status.Cancelado, Assert.Single(canceladas).Status);
			Assert.Empty(BMCajas.ObtenerCajas(idSucursal, null));
		}

		[Fact]
		public void Bancos()
		{
			Banco banco = new Banco { Nombre = "BANCO PRUEBA", Status = Status.Nuevo };

			Assert.True(BMCajas.GuardarBanco(banco));
			Assert.Equal("BANCO PRUEBA", BMCajas.ObtenerBanco(banco.Id).Nombre);
			Assert.Contains(BMCajas.ObtenerBancos(), b => b.Id == banco.Id);

			// CancelarBanco returns false for an id that matches no bank. CancelarBancos skips
			// such ids and returns only the banks it cancelled.
			Assert.False(BMCajas.CancelarBanco(999999));
			Bancos cancelados = BMCajas.CancelarBancos(new[] { banco.Id, 999999u });
			Assert.Equal(Status.Cancelado, Assert.Single(cancelados).Status);
		}

		[Fact]
		public void Cheques()
		{
			uint idVenta = Bd.Venta(95, 100m);
			// The cheque needs a payment to hang on, so a pending payment of 100 is inserted for a
			// fresh sale. Its id becomes the cheque's IdPago.
			uint idPago = Bd.Insertar("INSERT INTO Pagos (IdVenta, IdMetodoPago, Importe, CveTipo, CveStatus) VALUES (@p0, 1, 100, 'CON', 'PEN')", idVenta);
			Cheque cheque = new Cheque { IdPago = idPago, IdBanco = 1, Folio = "123", Fecha = new DateTime(2026, 12, 1) };

			Assert.True(BMCajas.GuardarCheque(cheque));
			Assert.Equal("123", BMCajas.ObtenerCheque(cheque.Id).Folio);
			Assert.Equal(cheque.Id, Assert.Single(BMCajas.ObtenerChequesPorVenta(idVenta)).Id);
			// ObtenerChequesPorproveedor is expected to find the cheque by the payment id.
			Assert.Equal(cheque.Id, Assert.Single(BMCajas.ObtenerChequesPorproveedor(idPago)).Id);
			Assert.Equal(cheque.Id, Assert.Single(BMCajas.ObtenerCheques(idPago, 1, new DateTime(2026, 11, 1), new DateTime(2026, 12, 31))).Id);
			// A start date after the cheque's 1 Dec date finds nothing, even with the end left at
			// DateTime.MinValue.
			Assert.Empty(BMCajas.ObtenerCheques(idPago, 1, new DateTime(2026, 12, 2), DateTime.MinValue));

			Assert.True(BMCajas.EliminarCheque(cheque.Id));
			Assert.Null(BMCajas.ObtenerCheque(cheque.Id));
			// Once the row is gone, a second delete of the same id returns false.
			Assert.False(BMCajas.EliminarCheque(cheque.Id));
		}

		[Fact]
		public void SesionDeCaja()
		{
			uint idSucursal = Bd.Sucursal();
			Caja caja = Bd.Caja(idSucursal);
			Caja otra = Bd.Caja(idSucursal);

			// With two cajas in the sucursal, the session opens on the first one created. A repeat
			// call returns the same movement instead of opening another.
			MovimientoCaja movimiento = BMCajas.ObtenerSesion(idSucursal);
			Assert.Equal(caja.Id, movimiento.IdCaja);
			Assert.Equal(movimiento.Id, BMCajas.ObtenerSesion(idSucursal).Id);
			Assert.Equal(idSucursal, BMCajas.ObtenerMovimiento(movimiento.Id).IdSucursal);
			Assert.Equal(movimiento.Id, Assert.Single(BMCajas.ObtenerMovimientos(DateTime.MinValue, DateTime.MinValue, 0, idSucursal)).Id);
			Assert.True(BMCajas.ValidarMovimiento(movimiento.Id));
			// After validation, ValidadoPor on the movement row is expected to hold 1.
			Assert.Equal(1L, Convert.ToInt64(Bd.Valor("SELECT ValidadoPor FROM MovimientosCaja WHERE Id = @p0", movimiento.Id)));

			// Closing with a caja other than the movement's fails. Closing with its own caja
			// succeeds, after which the sucursal lists no movements.
			Assert.False(BMCajas.CerrarMovimiento(movimiento.Id, otra.Id));
			Assert.True(BMCajas.CerrarMovimiento(movimiento.Id, caja.Id));
			Assert.Empty(BMCajas.ObtenerMovimientos(DateTime.MinValue, DateTime.MinValue, 0, idSucursal));
		}

		[Fact]
		public void SesionSinPermisoSeRechaza()
		{
			uint idSucursal = Bd.Sucursal();
			Bd.Caja(idSucursal);
			Sesion.IdEmpleado = Bd.Empleado(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

			// The employee holds only the apply-payments privilege. Opening a session therefore
			// throws with the open-caja permission in the message, and no MovimientosCaja row is
			// written for the sucursal.
			ZeionException error = Assert.Throws<ZeionException>(() => BMCajas.ObtenerSesion(idSucursal));
			Assert.Contains(Privilegios.PERMISO_CAJA_ABRIR, error.Message);
			Assert.Equal(0L, Convert.ToInt64(Bd.Valor("SELECT COUNT(*) FROM MovimientosCaja WHERE IdSucursal = @p0", idSucursal)));
		}
	}
}
