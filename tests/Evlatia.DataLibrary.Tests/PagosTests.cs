/*
 * Tests the payments of a sale through BMCajas. It covers generating the schedule, applying a
 * payment to an open cash movement, collecting on delivery, layaway payments, cancelling,
 * unapplying and swapping payments, and customer credit balances. Refused operations are checked
 * through the message read by the inherited Error helper, which requires a ZeionException.
 * IdMovimiento, MetodoCheque and Saldo build or read the rows these checks rely on.
 */
using System;
using System.Linq;
using Evlatia.Entities;
using Xunit;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Pagos de una venta (calendario, cobro, contra entrega, apartados, correcciones) y saldos a favor.
	/// </summary>
	public class PagosTests : ConSesion
	{
		private static uint IdMovimiento(uint idPago)
		{
			// The column is read straight from the table, so the check sees what was stored. After
			// an unapply it is expected to be 0.
			return Convert.ToUInt32(Bd.Valor("SELECT IdMovimiento FROM Pagos WHERE Id = @p0", idPago));
		}

		private static SaldoAFavor Saldo(decimal importe)
		{
			// Each balance gets a new client, so lookups by client find only this balance.
			SaldoAFavor saldo = new SaldoAFavor { Origen = TipoOrigenSaldoAFavor.OrdenServicio, IdCliente = Bd.Cliente(), Importe = importe };
			Assert.True(BMCajas.GuardarSaldoAFavor(saldo));
			return saldo;
		}

		private static uint MetodoCheque()
		{
			// The method is flagged as a cheque, which makes AplicarPago ask for cheque data.
			MetodoPago metodo = new MetodoPago { Nombre = "CHEQUE", EsCheque = Logical.Si, Status = Status.Activo };
			Assert.True(BMCajas.GuardarMetodoPago(metodo));
			return metodo.Id;
		}

		[Fact]
		public void GenerarYConsultarPagos()
		{
			uint idVenta = Bd.Venta(95, 1100m, 18, 3, 100m);

			// Worked schedule: the four amounts sum to 1100. They are a 100 down payment and 1000
			// split three ways: 333.33, 333.33, and 333.34 with the leftover cent on the last. The
			// last falls due three months from today, and all start pending with method 5.
			Pagos pagos = BMCajas.GenerarPagos(idVenta);

			Assert.Equal(new[] { 100m, 333.33m, 333.33m, 333.34m }, pagos.Select(p => p.Importe));
			Assert.Equal(new[] { TipoPago.Contado, TipoPago.Parcial }, pagos.Select(p => p.Tipo).Distinct());
			Assert.All(pagos, p => Assert.Equal((StatusPago.Pendiente, 5u), (p.Status, p.IdMetodoPago)));
			Assert.Equal(DateTime.Today.AddMonths(3), pagos[3].FechaProgramada);
			// Generating again for the same sale returns nothing. A sale with no instalments
			// yields one payment for the whole 500.
			Assert.Empty(BMCajas.GenerarPagos(idVenta));
			Pago contado = Assert.Single(BMCajas.GenerarPagos(Bd.Venta(95, 500m)));
			Assert.Equal(500m, contado.Importe);

			// ObtenerPago fills a Pago that holds only an Id and returns true. Its other form
			// returns a new Pago by id.
			Pago registro = new Pago { Id = pagos[1].Id };
			Assert.True(BMCajas.ObtenerPago(registro));
			Assert.Equal(idVenta, registro.IdVenta);
			Assert.Equal(333.33m, BMCajas.ObtenerPago(pagos[1].Id).Importe);
			Assert.Equal(pagos.Select(p => p.Id), BMCajas.ObtenerPagosPorVenta(idVenta).Select(p => p.Id));
			// The last page of one row holds the newest payment.
			uint activos = Convert.ToUInt32(Bd.Valor("SELECT COUNT(*) FROM Pagos WHERE CveStatus <> 'CAN'"));
			// Counting pending rows the same way makes the cash payment, the newest pending one,
			// the only row of the last one-row page.
			uint pendientes = Convert.ToUInt32(Bd.Valor("SELECT COUNT(*) FROM Pagos WHERE CveStatus = 'PEN'"));
			Assert.Equal(contado.Id, Assert.Single(BMCajas.ObtenerPagos(Status.Activo, activos, 1)).Id);
			Assert.Equal(contado.Id, Assert.Single(BMCajas.ObtenerPagos(new Pago { Status = StatusPago.Pendiente }, pendientes, 1)).Id);

			uint idOrden = Bd.Insertar("INSERT INTO OrdenesTransporte (Fecha) VALUES (NOW())");
			Bd.Insertar("INSERT INTO OrdenesTransporteVentas (IdOrden, IdVenta) VALUES (@p0, @p1)", idOrden, idVenta);
			// All four scheduled payments of the sale linked to the transport order are still to
			// be collected.
			Assert.Equal(4, BMCajas.ObtenerPagosPorCobrarParaOrdenTransporte(idOrden).Count);
		}

		[Fact]
		public void AplicarPago()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 500m);
			Pago pendiente = Assert.Single(BMCajas.GenerarPagos(idVenta));

			// After the payment id come method 1, no credit balance (0), the amount and no cheque.
			Pago pago = BMCajas.AplicarPago(movimiento.Id, pendiente.Id, 1, 0, 500m, null);

			Assert.Equal(StatusPago.Aplicado, pago.Status);
			Assert.Equal(DateTime.Today, pago.FechaPago.Date);
			Assert.Equal(movimiento.Id, IdMovimiento(pago.Id));
			Assert.Equal(0m, BMVentas.ObtenerVenta(idVenta).Saldo);
			// Applying the already-applied payment again with 1 leaves it as it was, still 500.
			Assert.Equal(500m, BMCajas.AplicarPago(movimiento.Id, pendiente.Id, 1, 0, 1m, null).Importe);
		}

		[Fact]
		public void AplicarPagoReglas()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Pagos pagos = BMCajas.GenerarPagos(Bd.Venta(movimiento.IdSucursal, 600m, 18, 3));
			// The third instalment is cancelled first so the test can check that a cancelled
			// payment cannot be applied.
			BMCajas.CancelarPago(pagos[2].Id, null);

			Assert.Equal("El pago esta cancelado.", Error(() => BMCajas.AplicarPago(movimiento.Id, pagos[2].Id, 1, 0, 200m, null)));
			Assert.StartsWith("No fue posible localizar el tipo de método de pago.", Error(() => BMCajas.AplicarPago(movimiento.Id, pagos[0].Id, 999999, 0, 200m, null)));
			Assert.Equal("No es posible aplicar al comprobante el pago, ya que falta información del cheque relacionado a ella.",
				Error(() => BMCajas.AplicarPago(movimiento.Id, pagos[0].Id, MetodoCheque(), 0, 200m, new Cheque { IdBanco = 1, Folio = " " })));
			Assert.Equal(StatusPago.Pendiente, BMCajas.ObtenerPago(pagos[0].Id).Status);

			SaldoAFavor saldo = Saldo(150m);
			// Worked: with method 11 and a 150 balance, a 200 request is cut to 150. The balance
			// drops to 0 and is marked COMPLETED.
			Pago pago = BMCajas.AplicarPago(movimiento.Id, pagos[0].Id, 11, saldo.Id, 200m, null);

			Assert.Equal((150m, saldo.Id), (pago.Importe, pago.IdSaldoAFavor));
			Assert.Equal((0m, Status.COMPLETED), (BMCajas.ObtenerSaldoAFavor(saldo.Id).Saldo, BMCajas.ObtenerSaldoAFavor(saldo.Id).Status));
		}

		[Fact]
		public void CobrarAlEntregar()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Pago pendiente = Assert.Single(BMCajas.GenerarPagos(Bd.Venta(movimiento.IdSucursal, 800m)));

			Pago pago = BMCajas.CobrarAlEntregar(movimiento.Id, pendiente.Id, 1, 800m);

			Assert.Equal((StatusPago.Aplicado, 800m), (pago.Status, pago.Importe));
			Assert.Equal(movimiento.Id, IdMovimiento(pago.Id));
		}

		[Fact]
		public void GenerarPagoApartado()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1000m, cveTipo: "APA");
			SaldoAFavor saldo = Saldo(500m);

			Pago pago = BMCajas.GenerarPagoApartado(movimiento.Id, saldo.Id, new Pago { IdVenta = idVenta, IdMetodoPago = 11, Importe = 100m, Tipo = TipoPago.Parcial });

			Assert.Equal((StatusPago.Aplicado, movimiento.Id), (pago.Status, IdMovimiento(pago.Id)));
			Assert.Equal(400m, BMCajas.ObtenerSaldoAFavor(saldo.Id).Saldo);
			Assert.Equal(900m, BMVentas.ObtenerVenta(idVenta).Saldo);
			Comprobante recibo = pago.Comprobante;
			Assert.Equal((TipoComprobante.Ingreso, OrigenComprobante.Abono, StatusComprobante.Generada), (recibo.Tipo, recibo.Origen, recibo.Status));
			Assert.Equal(("I" + movimiento.IdCaja, 1u), (recibo.Serie, recibo.Folio));
			Assert.Equal((100m, 13.79m, 86.21m), (recibo.Importe, recibo.Impuesto, recibo.Subtotal));
			Assert.Equal(recibo.Id, BMCajas.ObtenerPago(pago.Id).IdComprobante);
		}

		[Fact]
		public void GenerarPagoApartadoReglas()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1000m, cveTipo: "APA");

			// 29 is under the 30 minimum, and 995 goes past the 990 recommended to close the
			// layaway. Both throw, and the empty list shows no payment was left on the sale.
			Assert.Equal($"No es posible aplicar el pago al comprobante, el pago es menor al minimo configurado para apartados en {30.0000m}.",
				Error(() => BMCajas.GenerarPagoApartado(movimiento.Id, 0, new Pago { IdVenta = idVenta, IdMetodoPago = 1, Importe = 29m })));
			Assert.StartsWith($"El importe recomendado para finalizar el apartado es de {990.00m} (el importe pagado por el cliente mas {10.0m} ",
				Error(() => BMCajas.GenerarPagoApartado(movimiento.Id, 0, new Pago { IdVenta = idVenta, IdMetodoPago = 1, Importe = 995m })));
			Assert.Empty(BMCajas.ObtenerPagosPorVenta(idVenta));
		}

		[Fact]
		public void CorregirPagos()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Pagos pagos = BMCajas.GenerarPagos(Bd.Venta(movimiento.IdSucursal, 1000m, 18, 3, 100m));

			// The reason passed to CancelarPago ends up in Observaciones.
			Pago cancelado = BMCajas.CancelarPago(pagos[3].Id, "DUPLICADO");
			Assert.Equal(StatusPago.Cancelado, cancelado.Status);
			Assert.Equal("DUPLICADO", Bd.Valor("SELECT Observaciones FROM Pagos WHERE Id = @p0", cancelado.Id));

			BMCajas.AplicarPago(movimiento.Id, pagos[0].Id, 1, 0, 100m, null);
			// Unapplying returns the payment to pending and clears its movement to 0.
			Pago desaplicado = BMCajas.DesaplicarPago(pagos[0].Id, movimiento.Id);
			Assert.Equal((StatusPago.Pendiente, 0u), (desaplicado.Status, IdMovimiento(desaplicado.Id)));

			BMCajas.AplicarPago(movimiento.Id, pagos[0].Id, 1, 0, 100m, null);
			// Worked swap: with the 100 of instalment 0 applied, swapping with instalment 1 (300)
			// leaves instalment 0 pending. It applies 100 of instalment 1, puts its other 200 in a
			// new pending payment, and moves the movement to instalment 1.
			Pagos cambio = BMCajas.Intercambiar(pagos[0].Id, pagos[1].Id);
			Assert.Equal(new[] { pagos[0].Id, pagos[1].Id }, cambio.Take(2).Select(p => p.Id));
			Assert.Equal(new[] { StatusPago.Pendiente, StatusPago.Aplicado, StatusPago.Pendiente }, cambio.Select(p => p.Status));
			Assert.Equal(new[] { 100m, 100m, 200m }, cambio.Select(p => p.Importe));
			Assert.Equal(movimiento.Id, IdMovimiento(pagos[1].Id));

			// A unique folio makes unapplying by folio reach only this cheque. The call returns
			// null on success.
			string folio = Guid.NewGuid().ToString("N").Substring(0, 20);
			BMCajas.AplicarPago(movimiento.Id, pagos[2].Id, MetodoCheque(), 0, 300m, new Cheque { IdBanco = 1, Folio = folio });
			Assert.Null(BMCajas.DesaplicarPagosCheques(folio));
			Assert.Equal((StatusPago.Pendiente, 0u), (BMCajas.ObtenerPago(pagos[2].Id).Status, IdMovimiento(pagos[2].Id)));
		}

		[Fact]
		public void DesaplicarPagoDeVentaFacturadaSeRechaza()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 500m);
			Pago pago = BMCajas.AplicarPago(movimiento.Id, Assert.Single(BMCajas.GenerarPagos(idVenta)).Id, 1, 0, 500m, null);
			// The FAC comprobante marks the sale as invoiced, so unapplying is refused and the
			// payment stays applied.
			Bd.Insertar("INSERT INTO Comprobantes (CveTipo, CveOrigen, CveStatus, IdVenta, Serie, Folio, Fecha) VALUES ('FAC', 'VEN', 'GEN', @p0, 'F', 1, NOW())", idVenta);

			Assert.Equal("No es posible aplicar el pago al comprobante, por que está facturada.", Error(() => BMCajas.DesaplicarPago(pago.Id, movimiento.Id)));
			Assert.Equal(StatusPago.Aplicado, BMCajas.ObtenerPago(pago.Id).Status);
		}

		[Fact]
		public void SaldosAFavor()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			SaldoAFavor saldo = Saldo(250m);
			uint idCliente = saldo.IdCliente;

			// A new balance starts with Saldo equal to its amount, status Nuevo and the session
			// employee as modifier.
			Assert.Equal((250m, Status.Nuevo, 1u), (saldo.Saldo, saldo.Status, saldo.ModificadoPor));
			Assert.Equal(idCliente, BMCajas.ObtenerSaldoAFavor(saldo.Id).IdCliente);
			SaldoAFavor registro = new SaldoAFavor { Id = saldo.Id };
			Assert.True(BMCajas.ObtenerSaldoAFavor(registro));
			Assert.Equal(TipoOrigenSaldoAFavor.OrdenServicio, registro.Origen);
			Assert.Contains(BMCajas.ObtenerSaldosAFavor(), s => s.Id == saldo.Id);
			Assert.Equal(saldo.Id, Assert.Single(BMCajas.ObtenerSaldosAFavorPorCliente(idCliente)).Id);
			// Nothing is up for return until a return is authorized.
			Assert.Empty(BMCajas.ObtenerSaldosAFavorParaDevolucion(idCliente));

			// Worked: 300 exceeds the 250 balance and is refused. 100 is authorized and paid out
			// once, since a second try returns false, which leaves 150.
			Assert.False(BMCajas.AutorizarDevolucionSaldoFavor(saldo.Id, 300m));
			Assert.True(BMCajas.AutorizarDevolucionSaldoFavor(saldo.Id, 100m));
			Assert.Equal(Logical.Si, Assert.Single(BMCajas.ObtenerSaldosAFavorParaDevolucion(idCliente)).Devolver);
			Assert.True(BMCajas.DevolverSaldoAFavor(saldo.Id, movimiento.Id));
			Assert.False(BMCajas.DevolverSaldoAFavor(saldo.Id, movimiento.Id));
			Assert.Equal(150m, BMCajas.ObtenerSaldoAFavor(saldo.Id).Saldo);
			Assert.Empty(BMCajas.ObtenerSaldosAFavorParaDevolucion(idCliente));

			// Cancelling succeeds once, and a second call returns false.
			Assert.True(BMCajas.CancelarSaldoAFavor(saldo.Id));
			Assert.False(BMCajas.CancelarSaldoAFavor(saldo.Id));
			Assert.Equal(Status.Cancelado, BMCajas.ObtenerSaldoAFavor(saldo.Id).Status);
		}
	}
}
