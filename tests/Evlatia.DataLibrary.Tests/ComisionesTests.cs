/*
 * Tests for invoicing commission payments collected in a caja movement, and for life-insurance
 * policies tied to an invoiced sale. Comision and VentaAsegurada write the needed rows straight
 * into the tables. Comision writes an applied COM payment. VentaAsegurada writes a plazo, a credit
 * policy, a paid sale and its invoice, each pointing at the one before by id. The commission tests
 * check that an invoice covers the commissions passed, that a billed commission is refused a
 * second time, and that a rejected attempt leaves nothing behind. The policy tests check how the
 * end date follows the plazo and which sales are refused.
 */
using System;
using System.Linq;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Xunit;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Facturación de comisiones y pólizas de seguro de vida.
	/// </summary>
	public class ComisionesTests : ConSesion
	{
		/// <summary>
		/// Una comisión cobrada en el movimiento (pago COM aplicado, como los crea GenerarPagoUltracredito).
		/// </summary>
		private static uint Comision(MovimientoCaja movimiento, decimal importe)
		{
			// Each commission hangs on its own new sale of 1000 in the movement's sucursal. It is
			// stored as type COM, status APL, with both dates set to now, the form
			// ObtenerComisionesSinFacturar is expected to return.
			return Bd.Insertar("INSERT INTO Pagos (IdVenta, IdMetodoPago, IdMovimiento, Importe, FechaProgramada, FechaPago, CveTipo, CveStatus)" +
				" VALUES (@p0, 1, @p1, @p2, NOW(), NOW(), 'COM', 'APL')", Bd.Venta(movimiento.IdSucursal, 1000m), movimiento.Id, importe);
		}

		/// <summary>
		/// Una venta pagada y facturada cuya política (con seguro o sin él) tiene el plazo dado, y su factura con la fecha dada.
		/// </summary>
		private static (uint IdVenta, uint IdFactura) VentaAsegurada(string cveTipo, uint duracion, DateTime fecha, string seguro = "S", string cveStatusFactura = "GEN")
		{
			// The plazo's type and length decide the policy end date. The credit policy points at
			// the plazo and carries the insurance flag ("S" or "N") that GuardarPolizaSeguro
			// checks.
			uint idPlazo = Bd.Insertar("INSERT INTO Plazos (CveTipo, Duracion) VALUES (@p0, @p1)", cveTipo, duracion);
			uint idPolitica = Bd.Insertar("INSERT INTO PoliticasCredito (Nombre, IdFormaCredito, IdPlazo, CveSeguro) VALUES ('CREDITO', 18, @p0, @p1)", idPlazo, seguro);
			// The sale is stored paid and invoiced in sucursal 95 for 1160 on the given date. The
			// tests expect that date to become the policy start date.
			uint idVenta = Bd.Insertar("INSERT INTO Ventas (IdCliente, IdSucursal, IdPolitica, FechaVenta, Importe, CveTipo, CveStatus, CveFacturada)" +
				" VALUES (@p0, 95, @p1, @p2, 1160, 'FIN', 'PAG', 'S')", Bd.Cliente(), idPolitica, fecha);
			// @p1 fills both IdVenta and Folio, so each invoice's folio equals its sale id and
			// stays distinct. cveStatusFactura lets a test create an already cancelled invoice.
			return (idVenta, Bd.Insertar("INSERT INTO Comprobantes (CveTipo, CveOrigen, CveStatus, IdVenta, IdRazonSocial, IdDireccion, Serie, Folio, Fecha, Importe)" +
				" VALUES ('FAC', 'VEN', @p0, @p1, 1, 1, 'PS', @p1, @p2, 1160)", cveStatusFactura, idVenta, fecha));
		}

		[Fact]
		public void FacturarComisiones()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint[] ids = { Comision(movimiento, 58m), Comision(movimiento, 58m) };
			Pagos comisiones = BMCajas.ObtenerComisionesSinFacturar(movimiento.IdSucursal);
			// Both commissions come back in the order they were inserted, which is why the ids
			// compare as a sequence.
			Assert.Equal(ids, comisiones.Select(p => p.Id));

			Comprobante factura = BMCajas.GenerarComprobantePorComisiones(movimiento.Id, movimiento.IdSucursal, DateTime.Today, DateTime.Today, comisiones);

			Comprobante guardada = BMCajas.ObtenerComprobante(factura.Id);
			// Two commissions of 58 add to 116. At 16% that splits into subtotal 116 / 1.16 = 100
			// and tax 16, on series "F" plus the sucursal id.
			Assert.Equal((TipoComprobante.Factura, StatusComprobante.Generada, "F" + movimiento.IdSucursal, 116m, 16m, 100m),
				(guardada.Tipo, guardada.Status, guardada.Serie, guardada.Importe, guardada.Impuesto, guardada.Subtotal));
			// The invoice carries a single concept, article 2, for the full 116.
			Assert.Equal((2u, 116m), (Assert.Single(guardada.Conceptos).IdArticulo, guardada.Conceptos[0].ImporteTotal));
			Venta venta = BMVentas.ObtenerVenta(factura.IdVenta);
			// Invoicing also creates a sale under policy id 1 that is paid, invoiced and finished
			// with no balance. Its detail row holds article 2 at 116.
			Assert.Equal((StatusVenta.Pagada, Logical.Si, Logical.Si, 0m, 1u), (venta.Status, venta.Facturada, venta.Finalizado, venta.Saldo, venta.IdPolitica));
			Assert.Equal(116m, Convert.ToDecimal(Bd.Valor("SELECT Importe FROM VentasDetalle WHERE IdVenta = @p0 AND IdArticulo = 2", venta.Id)));
			// The commissions are now linked to the invoice and no longer count as unbilled.
			Assert.Equal(ids, BMCajas.ObtenerComisionesPorComprobante(factura.Id).Select(p => p.Id));
			Assert.Empty(BMCajas.ObtenerComisionesSinFacturar(movimiento.IdSucursal));
		}

		[Fact]
		public void ComisionesFacturadasYVentaNoPagada()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Pagos comisiones = new Pagos { BMCajas.ObtenerPago(Comision(movimiento, 30m)) };
			// The first invoice for the single commission of 30 succeeds.
			Comprobante factura = BMCajas.GenerarComprobantePorComisiones(movimiento.Id, movimiento.IdSucursal, DateTime.Today, DateTime.Today, comisiones);

			// While that invoice stands, billing the same commission again is refused with this
			// message.
			Assert.Equal("No es posible emitir el comprobante, la comisión al que pertenece está facturada.",
				Error(() => BMCajas.GenerarComprobantePorComisiones(movimiento.Id, movimiento.IdSucursal, DateTime.Today, DateTime.Today, comisiones)));

			// Once its invoice is cancelled the commission is invoiced no more; a policy with a term cannot make the sale paid.
			Bd.Insertar("UPDATE Comprobantes SET CveStatus = 'CAN' WHERE Id = @p0", factura.Id);
			Assert.Equal(comisiones[0].Id, Assert.Single(BMCajas.ObtenerComisionesSinFacturar(movimiento.IdSucursal)).Id);
			// PoliticaFacturacionComisiones is a shared static, so its value is saved here and put
			// back in the finally block. Without that, later tests would bill commissions under
			// the credit policy.
			uint politica = Globales.PoliticaFacturacionComisiones;
			// The replacement policy has a six-month plazo, and the test expects it to be refused
			// because it cannot yield a paid sale.
			uint credito = Bd.Insertar("INSERT INTO PoliticasCredito (Nombre, IdFormaCredito, IdPlazo) VALUES ('CREDITO', 18, @p0)",
				Bd.Insertar("INSERT INTO Plazos (CveTipo, Duracion) VALUES ('MES', 6)"));
			Globales.PoliticaFacturacionComisiones = credito;
			try
			{
				Assert.Equal("La venta a crédito no puede registrarse pagada.",
					Error(() => BMCajas.GenerarComprobantePorComisiones(movimiento.Id, movimiento.IdSucursal, DateTime.Today, DateTime.Today, comisiones)));
			}
			finally
			{
				Globales.PoliticaFacturacionComisiones = politica;
			}
			// After the refusal the commission is still unbilled and no sale exists under the
			// credit policy, so nothing of the failed attempt remains.
			Assert.Single(BMCajas.ObtenerComisionesSinFacturar(movimiento.IdSucursal));
			Assert.Equal(0L, Convert.ToInt64(Bd.Valor("SELECT COUNT(*) FROM Ventas WHERE IdPolitica = @p0", credito)));
		}

		[Fact]
		public void PolizaSeguro()
		{
			DateTime fecha = new DateTime(2025, 1, 31);
			(uint idVenta, uint idFactura) = VentaAsegurada("MES", 6, fecha);
			PolizaSeguro poliza = new PolizaSeguro { IdVenta = idVenta, IdFactura = idFactura, Nombre = "JUAN", SegundoNombre = "CARLOS", Paterno = "PEREZ", Materno = "LOPEZ", Status = Status.Nuevo };
			// Saved in the caller's transaction, the policy goes when the caller rolls back.
			PolizaSeguro deshecha = new PolizaSeguro { IdVenta = idVenta, IdFactura = idFactura, Nombre = "ANA", Paterno = "RUIZ", Status = Status.Nuevo };
			// The wrapper is disposed with no commit call. The policy saved through its connection
			// and transaction is then expected to be missing.
			using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString))
				Assert.True(BMCajas.GuardarPolizaSeguro(deshecha, tw.Connection, tw.Transaction));
			Assert.Null(BMCajas.ObtenerPolizaSeguro(deshecha.Id));

			Assert.True(BMCajas.GuardarPolizaSeguro(poliza));

			// The start date is the sale date, and the end date adds the six-month plazo: 31 Jan
			// 2025 plus 6 months gives 31 Jul 2025. ModificadoPor is expected to be 1.
			Assert.Equal((fecha, new DateTime(2025, 7, 31), 1u), (poliza.FechaInicial, poliza.FechaFinal, poliza.ModificadoPor));
			Assert.Equal("PEREZ", BMCajas.ObtenerPolizaSeguro(poliza.Id).Paterno);
			PolizaSeguro registro = new PolizaSeguro { Id = poliza.Id };
			// This overload fills the passed object by its Id and returns whether the row was
			// found.
			Assert.True(BMCajas.ObtenerPolizaSeguro(registro));
			Assert.Equal(idFactura, registro.IdFactura);
			Assert.Equal(poliza.Id, BMCajas.ObtenerPolizaSeguroPorVenta(idVenta).Id);
			// The text "CARLOS PEREZ" matches the second name followed by the paternal surname.
			// "MARIA" matches nothing for the same sale.
			Assert.Equal(poliza.Id, Assert.Single(BMCajas.ObtenerPolizasSeguro(0, idFactura, "CARLOS PEREZ")).Id);
			Assert.Empty(BMCajas.ObtenerPolizasSeguro(idVenta, 0, "MARIA"));
			Assert.Equal(Status.Cancelado, BMCajas.CancelarPolizaSeguro(poliza.Id).Status);
			// Cancelling a policy that is already cancelled returns null, and no active policy
			// remains for the sale.
			Assert.Null(BMCajas.CancelarPolizaSeguro(poliza.Id));
			Assert.Empty(BMCajas.ObtenerPolizasSeguro(idVenta, 0, null, Status.Activo));
		}

		[Fact]
		public void FechaFinalPorPlazoYPolizasRechazadas()
		{
			// Builds an insured sale with the given plazo and returns the end date that
			// GuardarPolizaSeguro set on the policy.
			DateTime FechaFinal(string cveTipo, uint duracion, DateTime fecha)
			{
				(uint idVenta, uint idFactura) = VentaAsegurada(cveTipo, duracion, fecha);
				PolizaSeguro poliza = new PolizaSeguro { IdVenta = idVenta, IdFactura = idFactura, Nombre = "ANA", Status = Status.Nuevo };
				Assert.True(BMCajas.GuardarPolizaSeguro(poliza));
				return poliza.FechaFinal;
			}
			// End dates fall back to the month's last day. 29 Feb 2024 plus 2 years gives 28 Feb
			// 2026, and 31 Jan plus 1 month gives 28 Feb. 4 weeks is 28 days, so also 28 Feb. 30
			// days from 31 Jan 2025 crosses a 28-day February and lands on 2 Mar.
			Assert.Equal(new DateTime(2026, 2, 28), FechaFinal("ANI", 2, new DateTime(2024, 2, 29)));
			Assert.Equal(new DateTime(2025, 2, 28), FechaFinal("MES", 1, new DateTime(2025, 1, 31)));
			Assert.Equal(new DateTime(2025, 2, 28), FechaFinal("SEM", 4, new DateTime(2025, 1, 31)));
			Assert.Equal(new DateTime(2025, 3, 2), FechaFinal("DIA", 30, new DateTime(2025, 1, 31)));

			(uint venta, uint cancelada) = VentaAsegurada("MES", 6, DateTime.Today, cveStatusFactura: "CAN");
			// An invoice stored as cancelled is refused with the cancelled-sale message.
			// StartsWith lets text follow the sentence.
			Assert.StartsWith("No se puede obtener la póliza de seguro de vida al comprobante debido a que la venta a la que pertenece está cancelada.",
				Error(() => BMCajas.GuardarPolizaSeguro(new PolizaSeguro { IdVenta = venta, IdFactura = cancelada })));
			(uint sinSeguro, uint factura) = VentaAsegurada("MES", 6, DateTime.Today, "N");
			// A policy whose CveSeguro is "N" is refused with the message that no policy was
			// located.
			Assert.StartsWith("No se puede obtener la póliza de seguro de vida al comprobante debido a que no se localizó la política",
				Error(() => BMCajas.GuardarPolizaSeguro(new PolizaSeguro { IdVenta = sinSeguro, IdFactura = factura })));
		}
	}
}
