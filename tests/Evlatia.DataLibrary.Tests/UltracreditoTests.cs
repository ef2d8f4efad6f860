/*
 * Tests Ultracrédito payments at the cash register through BMCajas. It also covers payment in kind
 * (dación) and write-off (quebranto), the offer of a second credit, the credit provider's
 * instalment records and contrarecibos. The helpers insert rows with SQL: Credito adds a client
 * credit tied to a sale, Comprobante a comprobante of the sale, Pago a payment due some months
 * ahead, and Parcialidad an instalment linked to a collection payment. Columna reads one column of
 * a payment row back, and Salida locates the SMS and CrediErp files the tests read to see what was
 * sent. Solicitud gives each credit a fresh request reference so rows of earlier runs do not
 * collide.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Xunit;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Pagos de Ultracrédito en caja, dación y quebranto, segundo crédito, parcialidades del proveedor de crédito
	/// y contrarecibos.
	/// </summary>
	public class UltracreditoTests : ConSesion
	{
		private static string Solicitud()
		{
			// The reference is SOL plus 12 hex digits of a new GUID, so each call gives a
			// different one.
			return "SOL" + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		/// <summary>Crédito de cliente (cesión) de la venta, con cobro de comisión.</summary>
		private static uint Credito(uint idVenta, string solicitud)
		{
			// INSERT ... SELECT copies the client from the sale row, so a sale id with no row
			// inserts nothing. The credit is type PAR, charges commission (S) and is active.
			return Bd.Insertar("INSERT INTO CreditoRealClientes (IdCliente, IdVenta, Nombre, Solicitud, CveTipo, CveCobrarComision, CveStatus)" +
				" SELECT IdCliente, Id, 'CLIENTE PRUEBA', @p1, 'PAR', 'S', 'ACT' FROM Ventas WHERE Id = @p0", idVenta, solicitud);
		}

		/// <summary>Comprobante de la venta (de otro trabajo) con serie "V" + venta y folio 1.</summary>
		private static uint Comprobante(uint idVenta, string tipo, string status, string origen)
		{
			// Serie V plus the sale id, folio 1 and amount 1000 are the fixed values later checks
			// match, such as the SerieOriginal of dación payments.
			return Bd.Insertar("INSERT INTO Comprobantes (CveTipo, CveOrigen, CveStatus, IdVenta, IdRazonSocial, IdDireccion, Serie, Folio, Fecha, Importe)" +
				" VALUES (@p0, @p1, @p2, @p3, 1, 1, @p4, 1, NOW(), 1000)", tipo, origen, status, idVenta, "V" + idVenta);
		}

		/// <summary>Pago de la venta que vence en los meses dados.</summary>
		private static uint Pago(uint idVenta, string tipo, decimal importe, int meses, string status = "PEN", uint idMetodo = 5)
		{
			// The due date is today plus the given months. FechaPago is set to now only when the
			// status is APL and stays null otherwise, and the method is 5 unless given.
			return Bd.Insertar("INSERT INTO Pagos (IdVenta, IdMetodoPago, Importe, FechaProgramada, FechaPago, CveTipo, CveStatus) VALUES" +
				" (@p0, @p1, @p2, CURDATE() + INTERVAL @p3 MONTH, IF(@p4 = 'APL', NOW(), NULL), @p5, @p4)", idVenta, idMetodo, importe, meses, status, tipo);
		}

		/// <summary>Parcialidad programada del crédito con el pago de cobranza ligado.</summary>
		private static uint Parcialidad(uint idCredito, uint idPago)
		{
			// The instalment is programmed (PRO) for 500 with reference P plus the payment id. The
			// second insert links the payment to it.
			uint id = Bd.Insertar("INSERT INTO PagosUltraCreditos (IdCreditoCliente, Referencia, Parcialidad, CveStatus) VALUES (@p0, @p1, 500, 'PRO')", idCredito, "P" + idPago);
			Bd.Insertar("INSERT INTO PagosUltraCreditosPagos (IdPago, IdPagoCredito) VALUES (@p0, @p1)", idPago, id);
			return id;
		}

		private static T Columna<T>(string columna, uint idPago)
		{
			// The column name is joined into the query text and is only given literal names here.
			// The value is converted to T, such as uint for ids or string for statuses.
			return (T)Convert.ChangeType(Bd.Valor("SELECT " + columna + " FROM Pagos WHERE Id = @p0", idPago), typeof(T));
		}

		/// <summary>Archivo de la carpeta de salida de los sustitutos (como stubs/Salida.cs).</summary>
		private static string Salida(string archivo)
		{
			string carpeta = Environment.GetEnvironmentVariable("EVLATIA_SALIDA");
			// EVLATIA_SALIDA chooses the folder when it is set and not blank; otherwise an evlatia
			// folder under the temp path is used. An empty file name yields the folder itself.
			return Path.Combine(string.IsNullOrWhiteSpace(carpeta) ? Path.Combine(Path.GetTempPath(), "evlatia") : carpeta, archivo);
		}

		[Fact]
		public void GenerarPagoUltracredito()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 5000m, 18);
			uint idCredito = Credito(idVenta, Solicitud());

			// Worked: 116 of capital gives a remision with subtotal 100 and tax 16, and the 58
			// extra charge gives an invoice whose single concept carries IVA 8 on 50. The 20
			// commission gets no comprobante, so its IdComprobante is 0. The payments come back as
			// capital, commission and charge, all applied to this movement.
			Pagos pagos = BMCajas.GenerarPagoUltracredito(movimiento.Id, 1, 1, 1, idCredito, 116m, 58m, 20m);

			Assert.Equal(new[] { (TipoPago.PagoUltracredito, 116m), (TipoPago.PagoComision, 20m), (TipoPago.PagoCargoExtraUltracredito, 58m) },
				pagos.Select(p => (p.Tipo, p.Importe)));
			Assert.All(pagos, p => Assert.Equal((StatusPago.Aplicado, idVenta, movimiento.Id), (p.Status, p.IdVenta, Columna<uint>("IdMovimiento", p.Id))));
			Comprobante capital = pagos[0].Comprobante, cargo = pagos[2].Comprobante;
			Assert.Equal((TipoComprobante.Remision, OrigenComprobante.Venta, "R" + movimiento.IdCaja, 16m, 100m),
				(capital.Tipo, capital.Origen, capital.Serie, capital.Impuesto, capital.Subtotal));
			Assert.Equal((TipoComprobante.Factura, OrigenComprobante.Ultracredito_Cargo_Adicional, "F" + movimiento.IdSucursal, 8m),
				(cargo.Tipo, cargo.Origen, cargo.Serie, Assert.Single(cargo.Conceptos).IVA));
			Assert.Equal(new[] { capital.Id, 0u, cargo.Id }, pagos.Select(p => Columna<uint>("IdComprobante", p.Id)));

			// Credit id 0 matches no credit and is refused with a message.
			Assert.Equal("No se obtuvo el crédito. No existe crédito con la información proporcionada.",
				Error(() => BMCajas.GenerarPagoUltracredito(movimiento.Id, 1, 1, 1, 0, 116m, 0m, 20m)));
		}

		[Fact]
		public void AplicarPagoUltracredito()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 5000m, 18);
			Comprobante(idVenta, "ING", "EMI", "VEN");
			uint idPago = Pago(idVenta, "MEN", 500m, 1);
			uint idParcialidad = Parcialidad(Credito(idVenta, Solicitud()), idPago);

			// 501 exceeds the 500 instalment and is refused.
			Assert.Equal("No se puede realizar el pago, el importe es mayor a la deuda original.",
				Error(() => BMCajas.AplicarPagoUltracredito(movimiento.Id, new Pago { Id = idPago, IdMetodoPago = 1, Importe = 501m })));
			// Worked: paying 300 of 500 applies 300 and creates a pending 200 remainder. The
			// ingreso receipt has one concept of 300.
			Pagos pagos = BMCajas.AplicarPagoUltracredito(movimiento.Id, new Pago { Id = idPago, IdMetodoPago = 1, Importe = 300m });

			Assert.Equal(new[] { (StatusPago.Aplicado, 300m), (StatusPago.Pendiente, 200m) }, pagos.Select(p => (p.Status, p.Importe)));
			Assert.Equal((TipoComprobante.Ingreso, OrigenComprobante.Ultracredito, "I" + movimiento.IdCaja, 300m),
				(pagos[0].Comprobante.Tipo, pagos[0].Comprobante.Origen, pagos[0].Comprobante.Serie, Assert.Single(pagos[0].Comprobante.Conceptos).ImporteTotal));
			// The remainder stays linked to the credit instalment of the payment.
			PagoCredito parcialidad = Assert.Single(BMCajas.ObtenerCreditosPorVenta(idVenta));
			Assert.Equal(idParcialidad, parcialidad.Id);
			Assert.Equal(new[] { idPago, pagos[1].Id }, parcialidad.Pagos.Select(p => p.Id));
		}

		[Fact]
		public void AplicarPagoUltracreditoPorImporteYSegundoCredito()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 1000m, 18);
			string solicitud = Solicitud();
			uint idCredito = Credito(idVenta, solicitud);
			Comprobante(idVenta, "ING", "EMI", "VEN");
			uint primero = Pago(idVenta, "MEN", 500m, 1), segundo = Pago(idVenta, "MEN", 500m, 2);
			uint idParcialidad = Parcialidad(idCredito, segundo);
			uint idBanco = Bd.Insertar("INSERT INTO Bancos (Nombre, CveStatus) VALUES ('BANCO PRUEBA', 'ACT')");
			uint idMetodo = Bd.Insertar("INSERT INTO MetodosPago (Nombre, CveGeneraSaldo, CveAplicaSaldo, CveCheque, CveComision, CveCredito, CveStatus)" +
				" VALUES ('TRANSFERENCIA', 'N', 'N', 'S', 'N', 'N', 'ACT')");

			// Worked: 700 over two pending 500 payments settles the first, applies 200 of the
			// second and leaves a new pending 300. The two applied payments get ingreso receipts
			// whose cheque data carries the bank as destination.
			Pagos pagos = BMCajas.AplicarPagoUltracreditoPorImporte(movimiento.Id, idCredito, 700m, idMetodo, idBanco);

			Assert.Equal(new[] { (primero, StatusPago.Aplicado, 500m), (segundo, StatusPago.Aplicado, 200m), (pagos[2].Id, StatusPago.Pendiente, 300m) },
				pagos.Select(p => (p.Id, p.Status, p.Importe)));
			Assert.All(pagos.Take(2), p => Assert.Equal((TipoComprobante.Ingreso, idBanco), (p.Comprobante.Tipo, BMCajas.ObtenerPago(p.Id).Cheque.IdBancoDestino)));
			// The instalment linked to the second payment ends up holding it and the 300
			// remainder.
			Assert.Equal(new[] { segundo, pagos[2].Id }, BMCajas.ObtenerCreditosPorVenta(idVenta).Single(c => c.Id == idParcialidad).Pagos.Select(p => p.Id));

			// The collected 700 of the account (nothing overdue) is offered as a second credit, by request and by client.
			uint idCliente = Convert.ToUInt32(Bd.Valor("SELECT IdCliente FROM Ventas WHERE Id = @p0", idVenta));
			foreach (Ordennuevocredito orden in new[] { BMCajas.Obtenerordennuevocredito(solicitud), BMCajas.Obtenerordennuevocreditoporcliente(idCliente) })
				Assert.Equal((solicitud, idCliente, 700m), (orden.Solicitud, orden.IdCliente, orden.Importe));
			// A reference with no credit yields null.
			Assert.Null(BMCajas.Obtenerordennuevocredito(Solicitud()));
			// A phone number built from the clock ticks tells this run's message apart from files
			// of earlier runs.
			string telefono = "33" + DateTime.Now.Ticks % 100000000;
			// mandarsms returns true, and the message appears as an sms_*.xml file whose msisdn
			// element holds the phone.
			Assert.True(BMCajas.mandarsms(telefono, 700m));
			Assert.Contains(Directory.GetFiles(Salida(""), "sms_*.xml").Select(File.ReadAllText), x => x.Contains("<msisdn>" + telefono + "</msisdn>"));
		}

		[Fact]
		public void DacionYQuebranto()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 900m, 18);
			string solicitud = Solicitud();
			uint idCredito = Credito(idVenta, solicitud);
			Comprobante(idVenta, "VEN", "GEN", "ULT");
			// With a payment of the sale already collected, the instalments' receipts are Egreso.
			Pago(idVenta, "CON", 100m, 0, "APL", 1);
			uint primero = Pago(idVenta, "CRE", 400m, 1), segundo = Pago(idVenta, "CRE", 400m, 2);
			// The credit service is sent the configured user.
			Globales.CrediErpUsuario = "CAJA-PRUEBA";

			// Worked: 600 against the two 400 instalments settles the first, applies 200 of the
			// second and leaves a pending 200 remainder on method 26. The applied ones keep method
			// 5.
			Pagos dacion = BMCajas.AplicarPagoUltracreditoPorImporteDacion(movimiento.Id, idCredito, 600m);

			Assert.Equal(new[] { (primero, StatusPago.Aplicado, 400m, 5u), (segundo, StatusPago.Aplicado, 200m, 5u), (dacion[2].Id, StatusPago.Pendiente, 200m, 26u) },
				dacion.Select(p => (p.Id, p.Status, p.Importe, p.IdMetodoPago)));
			// Each applied payment is reported in a tab-separated key=value log line. The line
			// holds its web payment id, the configured user, the request, its amount in invariant
			// culture and payment type 4.
			string[] reportados = File.ReadAllLines(Salida("crediErp_pagos.log"));
			foreach (Pago pago in dacion.Take(2))
			{
				Assert.Equal((TipoComprobante.Egreso, pago.Comprobante.Id, "V" + idVenta), (pago.Comprobante.Tipo, Columna<uint>("IdComprobante", pago.Id), Columna<string>("SerieOriginal", pago.Id)));
				Assert.Contains(reportados, l => l.Contains("\tnIdPago=" + Columna<int>("IdPagoWeb", pago.Id) + "\tUsuarioNombre=CAJA-PRUEBA\t") && l.Contains("sRefCredito=" + solicitud) && l.Contains("nImporte=" + pago.Importe.ToString(CultureInfo.InvariantCulture)) && l.EndsWith("nIdTipoPago=4"));
			}
			// The pending remainder was not reported, so it has no web payment id.
			Assert.Equal(DBNull.Value, Bd.Valor("SELECT IdPagoWeb FROM Pagos WHERE Id = @p0", dacion[2].Id));

			// Quebranto reports the pending instalment (type 3) and only stores the id CrediErp answered.
			Pago quebranto = Assert.Single(BMCajas.AplicarPagoUltracreditoPorImportequebranto(movimiento.Id, idCredito, 200m));
			Assert.Equal((dacion[2].Id, "PEN"), (quebranto.Id, Columna<string>("CveStatus", quebranto.Id)));
			Assert.Contains(File.ReadAllLines(Salida("crediErp_pagos.log")), l => l.Contains("\tnIdPago=" + Columna<int>("IdPagoWeb", quebranto.Id) + "\t") && l.EndsWith("nIdTipoPago=3"));
			// Credit 0 finds no sale, and the dación is refused.
			Assert.Equal("El pago no se generó, por que no se encontró la venta.", Error(() => BMCajas.AplicarPagoUltracreditoPorImporteDacion(movimiento.Id, 0, 100m)));
		}

		[Fact]
		public void ValidarPagosCreditos()
		{
			uint idVenta = Bd.Venta(95, 3000m, 18);
			uint idFactura = Comprobante(idVenta, "FAC", "ACE", "SIS");
			string solicitud = Solicitud();
			// Registro builds an instalment of the same request and sale comprobante, due in a
			// month for 1000. Only the reference and the type vary.
			PagoCredito Registro(string referencia, TipoPagoCredito tipo = TipoPagoCredito.Parcialidad) => new PagoCredito { ReferenciaCredito = solicitud,
				Referencia = referencia, Serie = "V" + idVenta, Folio = 1, FechaVencimiento = DateTime.Today.AddMonths(1), Parcialidad = 1000m, TipoCredito = tipo };

			// Two Secuencia records with the same reference throw ArgumentException. Ordinary
			// instalments with references 1 and 2 are accepted.
			Assert.Throws<ArgumentException>(() => BMCajas.ValidarPagosCreditos(new PagosCreditos { Registro("1", TipoPagoCredito.Secuencia), Registro("1", TipoPagoCredito.Secuencia) }));
			InfoPagoCredito info = BMCajas.ValidarPagosCreditos(new PagosCreditos { Registro("1"), Registro("2") });

			// The stored instalment resolves the sale and the invoice from serie and folio, and
			// starts as Programado.
			PagoCredito credito = BMCajas.ObtenerCredito(info.Creditos[0].Id);
			Assert.Equal((solicitud, "1", idVenta, idFactura, "V" + idVenta, 1u, 1000m, StatusPagoCredito.Programado),
				(credito.ReferenciaCredito, credito.Referencia, credito.IdVenta, credito.IdComprobante, credito.Serie, credito.Folio, credito.Parcialidad, credito.Status));
			CesionCliente cesion = BMCajas.ObtenerCreditosrealPorVenta(idVenta);
			Assert.Equal((solicitud, TipoCreditoRealCliente.Parcial, "CLIENTE PRUEBA"), (cesion.Solicitud, cesion.Tipo, cesion.Nombre));
			// With the first two date bounds at MinValue and the last two spanning today to a
			// month ahead, both instalments are returned.
			Assert.Equal(2, BMCajas.ObtenerCreditos(cesion.Id, DateTime.MinValue, DateTime.MinValue, DateTime.Today, DateTime.Today.AddMonths(1)).Count);

			// A later reception links the collection payments it brings to the stored instalment, which is not sent, whatever
			// status the received record carries.
			PagoCredito recibido = Registro("1");
			recibido.Status = StatusPagoCredito.Enviado;
			recibido.Pagos = new Pagos { BMCajas.ObtenerPago(Pago(idVenta, "CON", 1000m, 1)) };
			BMCajas.ValidarPagosCreditos(new PagosCreditos { recibido });
			// The received record is matched to stored instalment 1 and gets it as Anterior.
			Assert.Equal(credito.Id, recibido.Anterior.Id);
			Assert.Equal(recibido.Pagos[0].Id, Assert.Single(BMCajas.ObtenerCreditosPorVenta(idVenta).Single(x => x.Id == credito.Id).Pagos).Id);

			PagoCredito aplicar = new PagoCredito { IdComprobante = idFactura, ReferenciaCredito = solicitud, Referencia = "2" };
			// Applying against the valid invoice returns false but fills the credit and instalment
			// ids on the record. A cancelled comprobante is refused with a message.
			Assert.False(BMCajas.AplicacionPagosCreditos(new PagosCreditos { aplicar }));
			Assert.Equal((cesion.Id, info.Creditos[1].Id), (aplicar.IdCreditoCliente, aplicar.Id));
			aplicar.IdComprobante = Comprobante(idVenta, "FAC", "CAN", "SIS");
			Assert.Equal("El comprobante está cancelado no se puede utilizar.", Error(() => BMCajas.AplicacionPagosCreditos(new PagosCreditos { aplicar })));
		}

		[Fact]
		public void ValidarPagosCreditosDeDosCreditosLigaElPagoDeContado()
		{
			// The ordinary instalments of two credits both number from 1; a finished cash payment of the sale with the due date and
			// amount of an instalment is linked to it.
			uint ventaA = Bd.Venta(95, 4000m, 18), ventaB = Bd.Venta(95, 2000m, 18);
			Comprobante(ventaA, "FAC", "ACE", "SIS");
			Comprobante(ventaB, "FAC", "ACE", "SIS");
			// The FIN cash payment of sale A is 1000 and due in two months, matching instalment 2
			// of credit A, which is due AddMonths(2) for 1000.
			uint contado = Pago(ventaA, "CON", 1000m, 2, "FIN", 1);
			string solicitudA = Solicitud(), solicitudB = Solicitud();
			PagosCreditos lote = new PagosCreditos();
			// Credit A gets four instalments and credit B two, each due i months ahead for 1000,
			// so references 1 and 2 exist in both.
			foreach ((string solicitud, uint idVenta, int parcialidades) in new[] { (solicitudA, ventaA, 4), (solicitudB, ventaB, 2) })
				for (int i = 1; i <= parcialidades; i++)
					lote.Add(new PagoCredito { ReferenciaCredito = solicitud, Referencia = i.ToString(), Serie = "V" + idVenta, Folio = 1,
						FechaVencimiento = DateTime.Today.AddMonths(i), Parcialidad = 1000m });

			BMCajas.ValidarPagosCreditos(lote);

			PagosCreditos creditosA = BMCajas.ObtenerCreditosPorVenta(ventaA);
			Assert.Equal(new[] { "1", "2", "3", "4" }, creditosA.Select(c => c.Referencia));
			Assert.Equal(new[] { "1", "2" }, BMCajas.ObtenerCreditosPorVenta(ventaB).Select(c => c.Referencia));
			Assert.Equal(contado, Assert.Single(creditosA[1].Pagos).Id);
			Assert.All(creditosA.Where(c => c.Referencia != "2"), c => Assert.Empty(c.Pagos));
			// Instalments sent without a type are stored as PAR.
			Assert.Equal("PAR", Bd.Valor("SELECT CveTipo FROM PagosUltraCreditos WHERE Id = @p0", creditosA[0].Id));
		}

		[Fact]
		public void AsignarEliminarYCancelarPagosDeCredito()
		{
			uint idVenta = Bd.Venta(95, 3000m, 18);
			string solicitud = Solicitud();
			uint idPago = Pago(idVenta, "CON", 1000m, 1), otro = Pago(idVenta, "CON", 150m, 1);
			PagoCredito parcialidad = new PagoCredito { ReferenciaCredito = solicitud, Referencia = "1", FechaVencimiento = DateTime.Today, Parcialidad = 1000m };

			// Assigning creates the client credit for the sale and the instalment, and fills the
			// record's payment list. Assigning the same payment twice is refused.
			Assert.True(BMCajas.AsignarPagoCobranzaACredito(idPago, parcialidad, false));
			Assert.Equal((idVenta, idPago), (BMCajas.ObtenerCreditosrealPorVenta(idVenta).IdVenta, Assert.Single(parcialidad.Pagos).Id));
			Assert.StartsWith("El pago esta asignado", Error(() => BMCajas.AsignarPagoCobranzaACredito(idPago, parcialidad, false)));
			// Adjusting the balance sets the instalment to what its payments add up to.
			Assert.True(BMCajas.AsignarPagoCobranzaACredito(otro, new PagoCredito { ReferenciaCredito = solicitud, Referencia = "1" }, true));
			// Worked: 1000 + 150 = 1150, spread over two payments.
			Assert.Equal((1150m, 2), (BMCajas.ObtenerCredito(parcialidad.Id).Parcialidad, BMCajas.ObtenerCreditosPorVenta(idVenta).Single().Pagos.Count));

			// Removing the 150 payment lets it be assigned to a new instalment 2, which is then
			// cancelled with a reason. Removing a payment from a cancelled instalment is refused.
			Assert.True(BMCajas.EliminarPagoCobranzaDeCredito(otro, parcialidad.Id));
			PagoCredito segunda = new PagoCredito { ReferenciaCredito = solicitud, Referencia = "2", FechaVencimiento = DateTime.Today.AddMonths(1), Parcialidad = 150m };
			Assert.True(BMCajas.AsignarPagoCobranzaACredito(otro, segunda, false));
			Assert.Equal(StatusPagoCredito.Cancelado, BMCajas.CancelarPagoCredito(segunda.Id, "CAPTURA DUPLICADA").Status);
			Assert.Equal("No se puede aplicar al comprobante el pago, el crédito al que pertenece está cancelado.", Error(() => BMCajas.EliminarPagoCobranzaDeCredito(otro, segunda.Id)));

			// Setting ENV directly marks the instalment as sent. Removal is then refused, and
			// cancelling returns null.
			Bd.Insertar("UPDATE PagosUltraCreditos SET CveStatus = 'ENV' WHERE Id = @p0", parcialidad.Id);
			Assert.Equal("El pago de credito ya está ENVIADO y no se puede modificar. Si necesitas modificar el pago, solicítalo a contraloría.",
				Error(() => BMCajas.EliminarPagoCobranzaDeCredito(idPago, parcialidad.Id)));
			Assert.Null(BMCajas.CancelarPagoCredito(parcialidad.Id, "ENVIADO"));
		}

		[Fact]
		public void Contrarecibos()
		{
			MovimientoCaja movimiento = Bd.Movimiento();
			uint idVenta = Bd.Venta(movimiento.IdSucursal, 900m, 18);
			// Two applied payments of 400 and 500, due today, make a contrarecibo of 900.
			Pagos pagos = new Pagos { BMCajas.ObtenerPago(Pago(idVenta, "PAR", 400m, 0, "APL")), BMCajas.ObtenerPago(Pago(idVenta, "PAR", 500m, 0, "APL")) };
			uint[] ids = pagos.Select(p => p.Id).ToArray();
			// Intersect keeps only this test's ids from lists that may hold other rows, in the
			// order of the returned list.
			Assert.Equal(ids, BMCajas.ObtenerPagosParaContrareciboTaltavel(DateTime.Today).Select(p => p.Id).Intersect(ids));
			Assert.Equal(ids, BMCajas.ObtenerUltracreditosSinContrarecibo().Select(p => p.Id).Intersect(ids));

			Contrarecibo contrarecibo = new Contrarecibo { Tipo = TipoContrarecibo.Ultracredito, FechaPago = DateTime.Today.AddDays(15), Pagos = pagos };
			// Saving assigns the Id. The contrarecibo starts as Nuevo with the 900 total and the
			// given payment date.
			Assert.True(BMCajas.GuardarContrarecibo(contrarecibo));

			Contrarecibo guardado = BMCajas.ObtenerContrarecibo(contrarecibo.Id);
			Assert.Equal((900m, Status.Nuevo, DateTime.Today.AddDays(15)), (guardado.Importe, guardado.Status, guardado.FechaPago));
			Assert.Contains(BMCajas.ObtenerContrarecibos(DateTime.Today, DateTime.Today, TipoContrarecibo.Ultracredito), c => c.Id == contrarecibo.Id);
			Assert.Equal(ids, BMCajas.ObtenerPagosPorContrarecibo(contrarecibo.Id).Select(p => p.Id));
			// Linked payments drop out of the pending list, and linking one of them again is
			// refused.
			Assert.Empty(BMCajas.ObtenerUltracreditosSinContrarecibo().Select(p => p.Id).Intersect(ids));
			Assert.Equal("El pago esta ligado a un contrarecibo, no es posible ligarlo a un comprobante.",
				Error(() => BMCajas.GuardarContrarecibo(new Contrarecibo { Tipo = TipoContrarecibo.Ultracredito, Pagos = new Pagos { pagos[1] } })));

			// Cancelling the contrarecibo returns its payments to the pending list.
			Assert.True(BMCajas.CancelarContrarecibo(contrarecibo.Id));
			Assert.Equal(Status.Cancelado, BMCajas.ObtenerContrarecibo(contrarecibo.Id).Status);
			Assert.Equal(ids, BMCajas.ObtenerUltracreditosSinContrarecibo().Select(p => p.Id).Intersect(ids));
		}
	}
}
