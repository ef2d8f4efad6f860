/*
 * Tests for comprobantes through BMCajas: invoicing a paid sale, capturing comprobantes with their
 * razón social and address, credit notes, stamping and mailing, changing the payment method,
 * cancelling, querying, and editing concepts. Factura, Emitir and Capturado build the usual
 * starting points. Factura gives a cash sale paid in full and invoiced, Emitir an emission to a
 * new receiver, and Capturado an unsaved caja comprobante. Rfc gives each receiver a new RFC, so
 * lookups of a razón social by RFC do not meet rows from other tests. Several tests read the files
 * the code writes (the XML, the mail folder and a service log) and compare them with stored
 * values.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Xunit;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Comprobantes de una venta, datos fiscales, notas de crédito, emisión, cambio de método de pago,
	/// cancelación, consultas y conceptos.
	/// </summary>
	public class ComprobantesTests : ConSesion
	{
		/// <summary>
		/// Builds "R" plus the first 11 hex digits of a new GUID in upper case, a 12-character
		/// value that differs on each call.
		/// </summary>
		private static string Rfc()
		{
			return "R" + Guid.NewGuid().ToString("N").Substring(0, 11).ToUpper();
		}

		/// <summary>Una venta de contado de la sucursal del movimiento, cobrada en caja y facturada.</summary>
		private static Comprobante Factura(MovimientoCaja movimiento)
		{
			// The whole 1160 is applied to the sale's single generated payment.
			// GenerarComprobantePorVenta refuses sales that are not fully paid, as
			// GenerarComprobantePorVentaReglas shows.
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1160m);
			Pago pago = Assert.Single(BMCajas.GenerarPagos(idVenta));
			BMCajas.AplicarPago(movimiento.Id, pago.Id, 1, 0, 1160m, null);
			return Assert.Single(BMCajas.GenerarComprobantePorVenta(idVenta, movimiento.Id));
		}

		/// <summary>Timbra la factura a nombre de un receptor nuevo; deja el correo en la carpeta del XML.</summary>
		private static EmisionComprobante Emitir(MovimientoCaja movimiento, Comprobante factura, bool previa = false)
		{
			// The receiver gets a new RFC but keeps the invoice's own address. IdCaja comes from
			// the movement, while the payment form, method and CFDI use are fixed.
			EmisionComprobante opciones = new EmisionComprobante { Id = factura.Id, RFC = Rfc(), RazonSocial = "RECEPTOR SA", IdDireccion = factura.IdDireccion,
				IdCaja = (int)movimiento.IdCaja, Emails = "cliente@example.com", FormaPago = "EFECTIVO", FormaPagoEnum = 1, MetodoPago = "PUE", UsoCFDI = 3 };
			// With previa true, the tests expect the XML to be written and the result to come back
			// with no Timbre.
			return (EmisionComprobante)BMCajas.EmitirComprobante(opciones, "cliente@example.com", "3312345678", null, null, 601, previa);
		}

		/// <summary>Un comprobante capturado en caja, con RFC, nombre y una dirección nueva.</summary>
		private static Comprobante Capturado(TipoComprobante tipo, string rfc, string nombre, decimal importe = 116m)
		{
			// Origin Caja, series CAP and a 16% tax rate. The address carries no Id, so it is new
			// to the database.
			return new Comprobante { Tipo = tipo, Origen = OrigenComprobante.Caja, Serie = "CAP", Fecha = DateTime.Now, PorcentajeImpuesto = 0.16m,
				Importe = importe, RFC = rfc, RazonSocial = nombre, Direccion = new Lugar { Calle = "REFORMA", NumeroExterior = "1", CodigoPostal = "06600", Descripcion = "OFICINA" } };
		}

		[Fact]
		public void GenerarComprobantePorVenta()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1160m);
			// The detail row for article 7 has 2 units, 1 of them cancelled, at 2320 with 320 tax.
			// This checks that only the units still live reach the concept.
			Bd.Insertar("INSERT INTO VentasDetalle (IdVenta, IdArticulo, Cantidad, Cancelados, PrecioUnitario, Impuesto, Importe, CveOrigenPrecio, CveTipo, CveTipoEngrega, CveStatus)" +
				" VALUES (@p0, 7, 2, 1, 1000, 320, 2320, 'MAN', 'ELE', 'INM', 'NUE')", idVenta);
			Pago pago = Assert.Single(BMCajas.GenerarPagos(idVenta));
			BMCajas.AplicarPago(movimiento.Id, pago.Id, 1, 0, 1160m, null);

			Comprobante factura = Assert.Single(BMCajas.GenerarComprobantePorVenta(idVenta, movimiento.Id));

			Assert.Equal((TipoComprobante.Factura, OrigenComprobante.Venta, StatusComprobante.Generada), (factura.Tipo, factura.Origen, factura.Status));
			// The 1160 paid splits at 16% into subtotal 1000 and tax 160. The folio is expected to
			// be 1 in series "F" plus the sucursal id.
			Assert.Equal(("F" + movimiento.IdSucursal, 1u, 1000m, 160m, 1160m), (factura.Serie, factura.Folio, factura.Subtotal, factura.Impuesto, factura.Importe));
			// With no receiver given, the invoice goes to the generic RFC and name.
			Assert.Equal(("XAXX010101000", "PUBLICO EN GENERAL"), (factura.RFC, factura.RazonSocial));
			Concepto concepto = Assert.Single(BMCajas.ObtenerConceptos(factura.Id));
			// The concept keeps 2 − 1 = 1 unit, so its tax is 320 / 2 = 160 and its amount 2320 /
			// 2 = 1160.
			Assert.Equal((7u, 1m, 160m, 1160m), (concepto.IdArticulo, concepto.Cantidad, concepto.IVA, concepto.ImporteTotal));
			// The payment now points at the invoice, and the sale is flagged as invoiced.
			Assert.Equal(factura.Id, BMCajas.ObtenerPago(pago.Id).IdComprobante);
			Assert.Equal("S", Bd.Valor("SELECT CveFacturada FROM Ventas WHERE Id = @p0", idVenta));
			// A second call returns the existing invoice instead of issuing another.
			Assert.Equal(factura.Id, Assert.Single(BMCajas.GenerarComprobantePorVenta(idVenta, movimiento.Id)).Id);
		}

		[Fact]
		public void GenerarComprobantePorVentaUltracredito()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1000m, 18);
			Assert.Equal(5u, Assert.Single(BMCajas.GenerarPagos(idVenta)).IdMetodoPago);
			uint idCliente = Convert.ToUInt32(Bd.Valor("SELECT IdCliente FROM Ventas WHERE Id = @p0", idVenta));
			// Setting idprospecto to the client's own id makes the nIdProspecto value in the
			// expected log line equal idCliente.
			Bd.Insertar("UPDATE Clientes SET idprospecto = @p0 WHERE Id = @p0", idCliente);
			string solicitud = Guid.NewGuid().ToString("N");
			Bd.Insertar("INSERT INTO CreditoRealClientes (IdCliente, IdVenta, Solicitud, CveTipo, CveStatus) VALUES (@p0, @p1, @p2, 'UC1', 'ACT')", idCliente, idVenta, solicitud);
			// The credit service is sent the configured user.
			Globales.CrediErpUsuario = "CAJA-PRUEBA";

			Comprobante factura = Assert.Single(BMCajas.GenerarComprobantePorVenta(idVenta, movimiento.Id));

			// Invoicing marks the credit record with EstatusWebservice 1.
			Assert.Equal(1, Convert.ToInt32(Bd.Valor("SELECT EstatusWebservice FROM CreditoRealClientes WHERE IdVenta = @p0", idVenta)));
			// The log folder is EVLATIA_SALIDA when set and not blank, otherwise an evlatia folder
			// under the temp path. The test resolves it the same way to find
			// crediErp_facturacion.log.
			string salida = Environment.GetEnvironmentVariable("EVLATIA_SALIDA") is string s && s.Trim() != "" ? s : Path.Combine(Path.GetTempPath(), "evlatia");
			// The logged request is tab-separated. It carries the configured user, the client as
			// prospect, the invoice series and folio, and the Solicitud key as the reference.
			Assert.Contains($"UsuarioNombre=CAJA-PRUEBA\tnIdProspecto={idCliente}\tsSerie={factura.Serie}\tsFolio={factura.Folio}\tsReferenciaEvlatia={solicitud}",
				File.ReadAllText(Path.Combine(salida, "crediErp_facturacion.log")));
		}

		[Fact]
		public void GenerarComprobantePorVentaReglas()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint cancelada = Bd.Venta(movimiento.IdSucursal, 100m);
			Bd.Insertar("UPDATE Ventas SET CveStatus = 'CAN' WHERE Id = @p0", cancelada);
			// A sale with status CAN is refused before any invoice is made.
			Assert.Equal("No es posible emitir el comprobante, la venta al que pertenece está cancelada.",
				Error(() => BMCajas.GenerarComprobantePorVenta(cancelada, movimiento.Id)));
			// A sale of type APA is refused as a layaway still in force.
			Assert.Equal("No es posible emitir el comprobante, el apartado al que pertenece está vigente.",
				Error(() => BMCajas.GenerarComprobantePorVenta(Bd.Venta(movimiento.IdSucursal, 1000m, cveTipo: "APA"), movimiento.Id)));
			uint pendiente = Bd.Venta(movimiento.IdSucursal, 100m);
			BMCajas.GenerarPagos(pendiente);
			// GenerarPagos creates payments without applying them, so the sale is not fully paid
			// and invoicing is refused.
			Assert.Equal("No es posible aplicar el pago al comprobante, por que la venta no ha sido pagada en su totalidad.",
				Error(() => BMCajas.GenerarComprobantePorVenta(pendiente, movimiento.Id)));

			// Paid from a credit-note balance whose sale has no invoice: invoiced, with nothing to substitute.
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 500m);
			// The balance comes from a credit note (NCR) whose IdOrigen is the cancelled sale,
			// which has no invoice. Its Saldo is 0 of Importe 500.
			uint idSaldo = Bd.Insertar("INSERT INTO SaldosAFavor (CveOrigen, IdOrigen, IdCliente, Importe, Saldo, CveStatus) VALUES ('NCR', @p0, 1, 500, 0, 'COM')", cancelada);
			Bd.Insertar("INSERT INTO Pagos (IdVenta, IdMetodoPago, IdSaldoAFavor, IdMovimiento, Importe, FechaPago, CveTipo, CveStatus) VALUES (@p0, 11, @p1, @p2, 500, NOW(), 'PAG', 'PAG')",
				idVenta, idSaldo, movimiento.Id);
			Comprobante factura = Assert.Single(BMCajas.GenerarComprobantePorVenta(idVenta, movimiento.Id));
			// No ComprobantesSustituciones row names the new invoice as substitute.
			Assert.Equal(0L, Bd.Valor("SELECT COUNT(*) FROM ComprobantesSustituciones WHERE IdSustituto = @p0", factura.Id));
		}

		[Fact]
		public void GuardarComprobante()
		{
			uint idCliente = Bd.Cliente();
			string rfc = Rfc();
			Comprobante comprobante = Capturado(TipoComprobante.Factura, rfc, "EMPRESA UNO SA");

			// Regime 601 is stored on the razón social, and the razón social is linked to the
			// client.
			Assert.True(BMCajas.GuardarComprobante(idCliente, 601, comprobante));

			Comprobante leido = BMCajas.ObtenerComprobante(comprobante.Id);
			Assert.Equal((rfc, "EMPRESA UNO SA", "REFORMA", "OFICINA"), (leido.RFC, leido.RazonSocial, leido.Direccion.Calle, leido.Direccion.Descripcion));
			Assert.Equal(601, Convert.ToInt32(Bd.Valor("SELECT RegimenFiscal FROM RazonesSociales WHERE Id = @p0", leido.IdRazonSocial)));
			Assert.Equal(leido.IdRazonSocial, Convert.ToUInt32(Bd.Valor("SELECT IdRazonSocial FROM ClientesRazonesSociales WHERE IdCliente = @p0", idCliente)));
			// The same RFC under another name reuses the razón social and renames it.
			Comprobante otro = Capturado(TipoComprobante.Factura, rfc, "EMPRESA UNO SA DE CV");
			// The second comprobante reuses the saved address by its id.
			otro.IdDireccion = leido.IdDireccion;
			// Regime 0 is passed this time. The new name shows on the first comprobante as well,
			// because both read it from the one shared razón social.
			Assert.True(BMCajas.GuardarComprobante(idCliente, 0, otro));
			Assert.Equal((leido.IdRazonSocial, "EMPRESA UNO SA DE CV"), (otro.IdRazonSocial, BMCajas.ObtenerComprobante(comprobante.Id).RazonSocial));
			Comprobante sinDireccion = Capturado(TipoComprobante.Factura, Rfc(), "SIN DIRECCION");
			sinDireccion.Direccion = null;
			// Saving with no address fails with this message.
			Assert.Equal("Falta la dirección fiscal (fecha y fecha pago)  del comprobante.", Error(() => BMCajas.GuardarComprobante(idCliente, 601, sinDireccion)));

			DateTime fecha = new DateTime(2024, 5, 1, 10, 30, 0);
			// The stored date changes to the one given, time of day included.
			Assert.True(BMCajas.CambiarFechaComprobante(comprobante.Id, fecha));
			Assert.Equal(fecha, BMCajas.ObtenerComprobante(comprobante.Id).Fecha);
			// Looking up regime 616 gives one row, whose Descripcion is checked.
			DataRow regimen = Assert.Single(BMCajas.Obtenerregimenesporid(616).Tables[0].Rows.Cast<DataRow>());
			Assert.Equal("SIN OBLIGACIONES FISCALES", regimen["Descripcion"]);
		}

		[Fact]
		public void NotasCredito()
		{
			uint idCliente = Bd.Cliente();
			Comprobante nota = Capturado(TipoComprobante.NotaCredito, Rfc(), "CLIENTE NOTA");
			// A blank series is replaced with "NC" on save, and the note starts as Generada.
			nota.Serie = " ";

			Assert.True(BMCajas.GuardarNotaCredito(idCliente, nota));
			Assert.Equal(("NC", StatusComprobante.Generada), (nota.Serie, nota.Status));
			// Processing marks the note PAGADO, splits the 116 into 100 and 16, and creates one
			// NCP balance for the client.
			Assert.True(BMCajas.ProcesarNotaCredito(idCliente, 601, nota));

			Comprobante procesada = BMCajas.ObtenerComprobante(nota.Id);
			Assert.Equal((StatusComprobante.PAGADO, 100m, 16m, 116m), (procesada.Status, procesada.Subtotal, procesada.Impuesto, procesada.Importe));
			// CONCAT packs the count, client and largest balance into one string, so a single read
			// checks all three.
			string saldo = "SELECT CONCAT(COUNT(*), ' ', MAX(IdCliente), ' ', MAX(Saldo)) FROM SaldosAFavor WHERE CveOrigen = 'NCP' AND IdOrigen = @p0";
			Assert.Equal($"1 {idCliente} 116.00", Bd.Valor(saldo, nota.Id));
			// Processing the same note again still leaves a single balance of 116.
			Assert.True(BMCajas.ProcesarNotaCredito(idCliente, 601, nota));
			Assert.Equal($"1 {idCliente} 116.00", Bd.Valor(saldo, nota.Id));
		}

		[Fact]
		public void EmitirComprobante()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Comprobante factura = Factura(movimiento);
			// A preview comes first. It has no stamp, but its XML already holds the receiver's
			// name. The mail folder beside the XML is listed now, so only the file the real
			// emission adds is read later.
			EmisionComprobante previa = Emitir(movimiento, factura, true);
			Assert.Null(previa.Timbre);
			Assert.Contains("RECEPTOR SA", File.ReadAllText(previa.NombreXML));
			string correo = Path.Combine(Path.GetDirectoryName(previa.NombreXML), "correo");
			string[] antes = Directory.Exists(correo) ? Directory.GetFiles(correo) : new string[0];

			// The real emission returns a Timbre whose UUID must appear in the stored XML.
			string uuid = Emitir(movimiento, factura).Timbre.UUID;

			EmisionComprobante leido = Assert.Single(BMCajas.ObtenerComprobantesParaEmitir(TipoComprobante.Factura, 0, factura.IdVenta, 0, 0, "", 0, DateTime.MinValue, DateTime.MinValue));
			// The emission is read back as Emitido with the receiver name and email it was given.
			Assert.Equal((StatusComprobante.Emitido, "RECEPTOR SA", "cliente@example.com"), (leido.Status, leido.RazonSocial, leido.Emails));
			Assert.Contains($"UUID=\"{uuid}\"", File.ReadAllText(leido.NombreXML));
			Assert.Contains(leido.RFC, File.ReadAllText(leido.NombreXML));
			// Exactly one new file appears in the mail folder. Its subject names the series and
			// folio, and it mentions the XML file name.
			string mensaje = File.ReadAllText(Assert.Single(Directory.GetFiles(correo).Except(antes)));
			Assert.Contains("Subject: Comprobante fiscal " + factura.Serie + factura.Folio, mensaje);
			Assert.Contains(Path.GetFileName(leido.NombreXML), mensaje);
			// The emission also writes the email onto the sale's client.
			Assert.Equal("cliente@example.com", Bd.Valor("SELECT c.Email FROM Ventas v JOIN Clientes c ON c.Id = v.IdCliente WHERE v.Id = @p0", factura.IdVenta));
			// Issued: it comes back with its stamp and cannot be edited.
			Assert.Equal(uuid, Emitir(movimiento, factura).Timbre.UUID);
			// An emitted comprobante cannot be saved again.
			Assert.Equal("El comprobante está emitido no es posible guardar.", Error(() => BMCajas.GuardarComprobante(0, 601, leido)));
			// An emission with no Id is refused as not found.
			Assert.Equal("No se pudo obtener el comprobante.", Error(() => BMCajas.EmitirComprobante(new EmisionComprobante(), "", null, null, null, 601)));
		}

		[Fact]
		public void ActualizarPagoComprobante()
		{
			Comprobante factura = Factura(Bd.Movimiento());

			// The payment is switched to method 26 and linked to the invoice. Repeating the same
			// change is refused.
			Pago pago = BMCajas.ActualizarPagoComprobante(factura, BMCajas.ObtenerMetodoPago(26), null);

			Assert.Equal((26u, factura.Id), (pago.IdMetodoPago, pago.IdComprobante));
			Assert.Equal("El pago NO se guardó no es posible continuar.", Error(() => BMCajas.ActualizarPagoComprobante(factura, BMCajas.ObtenerMetodoPago(26), null)));
		}

		[Fact]
		public void CancelarComprobante()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Comprobante factura = Factura(movimiento);
			string uuid = Emitir(movimiento, factura).Timbre.UUID;
			// Finds the row in the cancellation list whose Foliohacienda is the stamp UUID, or
			// null when there is none.
			Func<DataRow> pendiente = () => BMCajas.Obtenercanceladosracimo().Tables[0].Rows.Cast<DataRow>().SingleOrDefault(r => (string)r["Foliohacienda"] == uuid);

			BMCajas.CancelarComprobante(factura.Id);

			Assert.Equal(StatusComprobante.Cancelado, BMCajas.ObtenerComprobante(factura.Id).Status);
			// The row carries SatEstatus "201" until CancelarTimbre removes it. A second
			// CancelarTimbre then returns false.
			Assert.Equal("201", pendiente()["SatEstatus"]);
			Assert.True(BMCajas.CancelarTimbre(factura.Id));
			Assert.Null(pendiente());
			Assert.False(BMCajas.CancelarTimbre(factura.Id));
			// This call is checked only for not throwing.
			BMCajas.VerificarComprobantesCanceladosPorVenta(factura.IdVenta);
			// Id 0 finds no comprobante and is refused.
			Assert.Equal("No se pudo obtener el comprobante.", Error(() => BMCajas.CancelarComprobante(0)));
		}

		[Fact]
		public void CancelarNotaCreditoCartera()
		{
			uint idCliente = Bd.Cliente();
			Comprobante nota = Capturado(TipoComprobante.CFDINotaCreditoCartera, Rfc(), "CLIENTE CARTERA", 200m);
			// The credit note is saved for 200, with a balance of the same amount behind it.
			Assert.True(BMCajas.GuardarComprobante(idCliente, 601, nota));
			SaldoAFavor saldo = new SaldoAFavor { Origen = TipoOrigenSaldoAFavor.NotaCreditoCartera, IdOrigen = nota.Id, IdCliente = idCliente, Importe = 200m };
			Assert.True(BMCajas.GuardarSaldoAFavor(saldo));
			// With Saldo lowered to 150 of 200, cancelling throws this message and the note stays
			// Generada. Once Saldo is back at 200, cancelling succeeds and the balance turns CAN.
			Bd.Insertar("UPDATE SaldosAFavor SET Saldo = 150 WHERE Id = @p0", saldo.Id);

			Assert.Equal("La Nota de Credito no corresponde al mismo cliente del pago de la venta a cancelar.", Error(() => BMCajas.CancelarComprobante(nota.Id)));
			Assert.Equal(StatusComprobante.Generada, BMCajas.ObtenerComprobante(nota.Id).Status);

			Bd.Insertar("UPDATE SaldosAFavor SET Saldo = 200 WHERE Id = @p0", saldo.Id);
			BMCajas.CancelarComprobante(nota.Id);
			Assert.Equal(StatusComprobante.Cancelado, BMCajas.ObtenerComprobante(nota.Id).Status);
			Assert.Equal("CAN", Bd.Valor("SELECT CveStatus FROM SaldosAFavor WHERE Id = @p0", saldo.Id));
		}

		[Fact]
		public void ConsultarComprobantes()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			Comprobante factura = Factura(movimiento);

			// A cash invoice is expected to carry the generic RFC and address id 1.
			Assert.Equal(("XAXX010101000", 1u), (BMCajas.ObtenerComprobante(factura.Id).RFC, BMCajas.ObtenerComprobante(factura.Id).Direccion.Id));
			Comprobante registro = new Comprobante { Id = factura.Id };
			// This overload fills the passed object by its Id and returns whether it was found.
			Assert.True(BMCajas.ObtenerComprobante(registro));
			Assert.Equal(factura.Serie, registro.Serie);
			Assert.Equal(factura.Id, BMCajas.ObtenerComprobantePorFolio(TipoComprobante.Factura, factura.Serie, factura.Folio).Id);
			Comprobante porFolio = new Comprobante { Tipo = TipoComprobante.Factura, Serie = factura.Serie, Folio = factura.Folio };
			Assert.True(BMCajas.ObtenerComprobantePorFolio(porFolio));
			Assert.Equal(factura.Id, porFolio.Id);
			// The range today to tomorrow includes the invoice. Starting tomorrow, with the end
			// left at MinValue, finds nothing.
			Assert.Equal(factura.Id, Assert.Single(BMCajas.ObtenerComprobantes(TipoComprobante.Factura, movimiento.Id, 0, 0, 0, factura.Serie, 0, DateTime.Today, DateTime.Today.AddDays(1))).Id);
			Assert.Empty(BMCajas.ObtenerComprobantes(TipoComprobante.Factura, movimiento.Id, 0, 0, 0, "", 0, DateTime.Today.AddDays(1), DateTime.MinValue));
			Assert.Equal(factura.Id, Assert.Single(BMCajas.ObtenerComprobantesParaEmitir(TipoComprobante.Todos, movimiento.Id, 0, 0, 0, "", 0, DateTime.MinValue, DateTime.MinValue)).Id);
			Assert.Equal(factura.Id, Assert.Single(BMCajas.ObtenerComprobantesPorVenta(TipoComprobante.Factura, factura.IdVenta, StatusComprobante.Generada)).Id);
			// The status filter applies: the invoice is found as Generada but not as Cancelado.
			Assert.Empty(BMCajas.ObtenerComprobantesPorVenta(TipoComprobante.Factura, factura.IdVenta, StatusComprobante.Cancelado));
			uint idCliente = Convert.ToUInt32(Bd.Valor("SELECT IdCliente FROM Ventas WHERE Id = @p0", factura.IdVenta));
			Assert.Equal(factura.Id, Assert.Single(BMCajas.ObtenerComprobantesPorCliente(idCliente, TipoComprobante.Todos)).Id);
			uint idPago = Convert.ToUInt32(Bd.Valor("SELECT Id FROM Pagos WHERE IdVenta = @p0", factura.IdVenta));
			// Linking the payment through ComprobantesPagos is what makes ObtenerInfoPagos return
			// it.
			Bd.Insertar("INSERT INTO ComprobantesPagos (IdComprobante, IdPago) VALUES (@p0, @p1)", factura.Id, idPago);
			Assert.Equal(idPago, Assert.Single(BMCajas.ObtenerInfoPagos(factura.Id)).IdPago);
		}

		[Fact]
		public void Conceptos()
		{
			Comprobante comprobante = Capturado(TipoComprobante.Factura, Rfc(), "EMPRESA CONCEPTOS");
			Assert.True(BMCajas.GuardarComprobante(Bd.Cliente(), 601, comprobante));
			uint id = comprobante.Id;
			Concepto concepto = new Concepto { IdComprobante = id, IdArticulo = 7, Cantidad = 1, IVA = 16m, ImporteTotal = 116m };

			// The first save assigns an Id. Saving again with Cantidad 2 updates that same row, as
			// the later reads by that Id show.
			Assert.True(BMCajas.GuardarConcepto(concepto));
			concepto.Cantidad = 2;
			Assert.True(BMCajas.GuardarConcepto(concepto));
			Assert.True(BMCajas.GuardarConcepto(new Concepto { IdComprobante = id, IdArticulo = 8, Cantidad = 1, ImporteTotal = 50m }));
			Assert.True(BMCajas.GuardarConcepto(new Concepto { IdComprobante = id, IdArticulo = 9, Cantidad = 1, ImporteTotal = 60m }));

			Assert.Equal((7u, 2m), (BMCajas.ObtenerConcepto(concepto.Id).IdArticulo, BMCajas.ObtenerConcepto(concepto.Id).Cantidad));
			Concepto registro = new Concepto { Id = concepto.Id };
			Assert.True(BMCajas.ObtenerConcepto(registro));
			Assert.Equal(116m, registro.ImporteTotal);
			Assert.Equal(concepto.Id, BMCajas.ObtenerConceptoPorArticulo(id, 7).Id);
			Concepto porArticulo = new Concepto { IdComprobante = id, IdArticulo = 8 };
			Assert.True(BMCajas.ObtenerConceptoPorArticulo(porArticulo));
			Assert.Equal(50m, porArticulo.ImporteTotal);
			// The three concepts come back in the order 7, 8, 9.
			Assert.Equal(new[] { 7u, 8u, 9u }, BMCajas.ObtenerConceptos(id).Select(c => c.IdArticulo));
			// Deleting by id gives true, then false once the row is gone. Deleting article 8, then
			// the remaining article 9 through EliminarConceptos, both succeed. With nothing left,
			// EliminarConceptos returns false.
			Assert.True(BMCajas.EliminarConcepto(concepto.Id));
			Assert.False(BMCajas.EliminarConcepto(concepto.Id));
			Assert.True(BMCajas.EliminarConcepto(id, 8));
			Assert.True(BMCajas.EliminarConceptos(id));
			Assert.Empty(BMCajas.ObtenerConceptos(id));
			Assert.False(BMCajas.EliminarConceptos(id));
		}
	}
}
