/*
 * Exercises the daily cash cut of a branch through BMCajas. It covers totals per payment method,
 * performing and authorizing the cut, deposit slips and card vouchers, changing a payment's
 * method, and journal entries for the cut and for suppliers. Most tests start from Sucursal, which
 * gives a new branch with an open cash session, and add payments to that session with Pago. Each
 * returned DataSet's first table is read through Filas. The ConSesion constructor signs in
 * employee 1 before each test, and the last test swaps the session employee to check permissions;
 * a cut must be performed before it is authorized, and authorizing it locks later changes.
 */
using System;
using System.Data;
using System.Linq;
using Evlatia.DataLibrary.Seguridad;
using Xunit;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Corte de caja, fichas y vouchers, cambio de método de pago, pólizas del corte y de proveedores.
	/// </summary>
	public class CorteTests : ConSesion
	{
		/// <summary>
		/// A fixed day anchors every cut query. Payments are placed at hours within it, and one
		/// dated a day later must fall outside the cut.
		/// </summary>
		private static readonly DateTime Dia = new DateTime(2026, 3, 10);

		/// <summary>
		/// Una sucursal nueva con caja y sesión abierta; regresa la sucursal y el movimiento.
		/// </summary>
		private static int Sucursal(out uint idMovimiento)
		{
			uint idSucursal = Bd.Sucursal();
			Bd.Caja(idSucursal);
			// The open session's Id is what Pago stores as IdMovimiento, which ties each payment
			// to this branch's cash.
			idMovimiento = BMCajas.ObtenerSesion(idSucursal).Id;
			return (int)idSucursal;
		}

		/// <summary>
		/// Un pago cobrado en el movimiento de caja dado.
		/// </summary>
		private static uint Pago(uint idMovimiento, uint idMetodoPago, decimal importe, DateTime fecha, string status = "APL")
		{
			// The row has no sale (IdVenta 0) and type CON. Status defaults to APL; passing CAN
			// makes a cancelled payment that the cut must leave out. The returned value is used as
			// the payment id.
			return Bd.Insertar("INSERT INTO Pagos (IdVenta, IdMetodoPago, IdMovimiento, Importe, FechaPago, CveTipo, CveStatus) VALUES (0, @p0, @p1, @p2, @p3, 'CON', @p4)",
				idMetodoPago, idMovimiento, importe, fecha, status);
		}

		private static DataRow[] Filas(DataSet ds)
		{
			// Only the first table is read, and its rows keep the order the query returned.
			return ds.Tables[0].Rows.Cast<DataRow>().ToArray();
		}

		[Fact]
		public void Corte()
		{
			int idSucursal = Sucursal(out uint idMovimiento);
			// Worked totals: cash (method 1) gets 100 and 50.5 within the day, for 150.5, and
			// method 26 gets 30. The 999 payment is cancelled and the 70 one falls on the next
			// day, so neither counts.
			Pago(idMovimiento, 1, 100m, Dia.AddHours(10));
			Pago(idMovimiento, 1, 50.5m, Dia.AddHours(18));
			Pago(idMovimiento, 26, 30m, Dia.AddHours(12));
			Pago(idMovimiento, 1, 999m, Dia.AddHours(11), "CAN");
			Pago(idMovimiento, 1, 70m, Dia.AddDays(1));

			// Two methods are expected, with cash first. The cash detail lists only the two
			// qualifying cash payments.
			DataRow[] metodos = Filas(BMCajas.ObtenerCorteportiposdepagos(idSucursal, Dia));
			Assert.Equal(2, metodos.Length);
			Assert.Equal("EFECTIVO", metodos[0]["MetodoPago"]);
			Assert.Equal(150.5m, (decimal)metodos[0]["Importe"]);
			Assert.Equal(30m, (decimal)metodos[1]["Importe"]);
			Assert.Equal(2, Filas(BMCajas.Obtenerdetallepormetodopago(idSucursal, Dia, 1)).Length);

			// Before the cut is performed the query returns no rows. Performing it yields one row
			// with the day total 100 + 50.5 + 30 = 180.5, status 1 and not yet authorized.
			Assert.Empty(Filas(BMCajas.consultarRealizarcorte(idSucursal, Dia)));
			DataRow corte = Assert.Single(Filas(BMCajas.Realizarcorte(idSucursal, Dia)));
			Assert.Equal(180.5m, (decimal)corte["Importe"]);
			Assert.Equal("1", corte["cvestatus"].ToString());
			Assert.Equal("0", corte["autorizado"].ToString());
			Assert.Equal("0", Filas(BMCajas.consultarAutorizarcorte(idSucursal, Dia))[0]["autorizado"].ToString());

			// Authorizing sets autorizado to 1, and the performed-cut query then shows the same
			// value.
			Assert.Equal("1", Filas(BMCajas.Autorizarcorte(idSucursal, Dia))[0]["autorizado"].ToString());
			Assert.Equal("1", Filas(BMCajas.consultarRealizarcorte(idSucursal, Dia))[0]["autorizado"].ToString());
		}

		[Fact]
		public void FichasVouchersYMetodoDePago()
		{
			int idSucursal = Sucursal(out uint idMovimiento);
			uint idPago = Pago(idMovimiento, 1, 200m, Dia.AddHours(10));
			uint idBanco = Bd.Insertar("INSERT INTO Bancos (Nombre, CveStatus) VALUES ('BANCO CORTE', 'ACT')");

			// AltaFicha returns null on success. Its id is not returned, so the new slip is found
			// again by listing the slips of the cut.
			Assert.Null(BMCajas.AltaFicha(idSucursal, Dia, (int)idBanco, Dia.AddDays(1), "EFECTIVO", 200m, "DEP-1", 0m));
			uint idFicha = Convert.ToUInt32(Assert.Single(Filas(BMCajas.Obtenerfichasporcorte(idSucursal, Dia)))["Id"]);
			// The modification replaces the amount, the reference and ImporteC. The listing
			// carries the bank name.
			BMCajas.ModFicha((int)idFicha, idSucursal, Dia, (int)idBanco, Dia.AddDays(1), "EFECTIVO", 180m, "DEP-2", 20m);
			DataRow ficha = Assert.Single(Filas(BMCajas.Obtenerfichasporcorte(idSucursal, Dia)));
			Assert.Equal(20m, (decimal)ficha["ImporteC"]);
			Assert.Equal("BANCO CORTE", ficha["Banco"]);
			// The first cancellation succeeds, and a second one on the same slip returns false. A
			// cancelled slip no longer appears in the listing.
			Assert.True(BMCajas.CancelarDetalleFicha(idFicha, idSucursal, Dia));
			Assert.False(BMCajas.CancelarDetalleFicha(idFicha, idSucursal, Dia));
			Assert.Empty(Filas(BMCajas.Obtenerfichasporcorte(idSucursal, Dia)));

			// Vouchers go through the same create, modify and cancel cycle, checked here through
			// the Referencia column.
			Assert.Null(BMCajas.Altavaucher(idSucursal, Dia, (int)idBanco, Dia, "TARJETA", 75m, "AUT-1"));
			uint idVoucher = Convert.ToUInt32(Assert.Single(Filas(BMCajas.Obtenervauchersporcorte(idSucursal, Dia)))["Id"]);
			BMCajas.Modvaucher((int)idVoucher, idSucursal, Dia, (int)idBanco, Dia, "TARJETA", 80m, "AUT-2");
			Assert.Equal("AUT-2", Assert.Single(Filas(BMCajas.Obtenervauchersporcorte(idSucursal, Dia)))["Referencia"]);
			Assert.True(BMCajas.CancelarDetallevaucher(idVoucher, idSucursal, Dia));
			Assert.Empty(Filas(BMCajas.Obtenervauchersporcorte(idSucursal, Dia)));

			// Moving the payment to method 26 with a bank makes it appear in that method's detail
			// with the bank id. An unknown method id is refused with false.
			Assert.True(BMCajas.Modificartipopago(idPago, 26, idBanco, idSucursal, Dia));
			Assert.Equal(idBanco, Convert.ToUInt32(Assert.Single(Filas(BMCajas.Obtenerdetallepormetodopago(idSucursal, Dia, 26)))["IdBanco"]));
			Assert.False(BMCajas.Modificartipopago(idPago, 999999, idBanco, idSucursal, Dia));
		}

		[Fact]
		public void PolizaDelCorte()
		{
			int idSucursal = Sucursal(out _);
			// Altapartida returns null on success. One C and one A entry are added, both for 150.
			Assert.Null(BMCajas.Altapartida(idSucursal, Dia, "1101-001", "EFECTIVO DEL DIA", 150m, "C"));
			BMCajas.Altapartida(idSucursal, Dia, "2101-001", "CLIENTES", 150m, "A");
			// Read with 0 as the last argument, Generada shows 0; after the modification, read
			// with 1, the first entry shows 1.
			DataRow[] partidas = Filas(BMCajas.Obtenervisualizarpoliza(idSucursal, Dia, 0));
			Assert.Equal(2, partidas.Length);
			Assert.Equal("0", partidas[0]["Generada"].ToString());

			int idPartida = Convert.ToInt32(partidas[1]["Id"]);
			// modpartida rewrites the account, description and amount of the second entry.
			// Cancelling that entry leaves a single one.
			BMCajas.modpartida(idPartida, idSucursal, Dia, "2101-002", "CLIENTES CREDITO", 140m, "A");
			partidas = Filas(BMCajas.Obtenervisualizarpoliza(idSucursal, Dia, 1));
			Assert.Equal("2101-002", partidas[1]["Referencia"]);
			Assert.Equal(140m, (decimal)partidas[1]["Importe"]);
			Assert.Equal("1", partidas[0]["Generada"].ToString());
			Assert.True(BMCajas.Cancelarpartida((uint)idPartida, idSucursal, Dia));
			Assert.Single(Filas(BMCajas.Obtenervisualizarpoliza(idSucursal, Dia, 0)));

			// Tying the request and the account number to the branch id keeps them distinct across
			// runs. The lookup by request finds exactly this account, and the lookup by name text
			// finds it among others.
			string solicitud = "S" + idSucursal;
			Bd.Insertar("INSERT INTO CuentasContables (Cuenta, Nombre, Solicitud) VALUES (@p0, 'CLIENTE CONTABLE', @p1)", "1105-" + idSucursal, solicitud);
			Assert.Equal("1105-" + idSucursal, Assert.Single(Filas(BMCajas.Obtenercuentascontables(solicitud, "")))["Cuenta"]);
			Assert.Contains(Filas(BMCajas.Obtenercuentascontables("", "CONTABLE")), c => c["Solicitud"].Equals(solicitud));
		}

		[Fact]
		public void PolizaDeProveedores()
		{
			// A random 20-character key keeps this supplier policy apart from rows of earlier
			// runs.
			string clave = Guid.NewGuid().ToString("N").Substring(0, 20);
			// Entries are grouped by date, key and R1. One C and one A entry of 1000 form the
			// policy.
			Assert.Null(BMCajas.Altapartidaprov(Dia, "5101-001", "FAC-10", "COMPRA", 1000m, "C", clave, "R1"));
			BMCajas.Altapartidaprov(Dia, "2101-900", "FAC-10", "PROVEEDOR", 1000m, "A", clave, "R1");
			DataRow[] partidas = Filas(BMCajas.Obtenervisualizarpolizaprov(Dia, clave, "R1", 0));
			Assert.Equal(2, partidas.Length);
			int id = Convert.ToInt32(partidas[1]["Id"]);
			BMCajas.modpartidaprov(id, "2101-901", "PROVEEDOR X", 990m, "A", clave, "R1");
			// Authorizing reports the rows it updated: both entries, after the second was changed
			// to 2101-901 for 990.
			Assert.Equal(2L, Convert.ToInt64(Filas(BMCajas.autorizapolizaprovegresos(Dia, clave, "R1", 1))[0]["Actualizadas"]));
			partidas = Filas(BMCajas.Obtenervisualizarpolizaprov(Dia, clave, "R1", 0));
			Assert.Equal("2101-901", partidas[1]["Cuenta"]);
			Assert.Equal("1", partidas[1]["Autorizado"].ToString());
			// Cancelling one entry reports one row deleted, which leaves one entry under the key.
			Assert.Equal(1L, Convert.ToInt64(Filas(BMCajas.cancelarpartidaprov((uint)id))[0]["Eliminadas"]));
			Assert.Single(Filas(BMCajas.Obtenervisualizarpolizaprov(Dia, clave, "R1", 0)));

			// The next comprobante id is one past the current maximum, or 1 on an empty table,
			// which gives the credit-note entries a group of their own.
			int idComprobante = Convert.ToInt32(Bd.Valor("SELECT IFNULL(MAX(IdComprobante), 0) + 1 FROM PartidasProveedoresNC"));
			Assert.Null(BMCajas.Altapartidaprovnc("2101-900", "NC-5", "DEVOLUCION", 100m, "C", idComprobante));
			int idnc = Convert.ToInt32(Assert.Single(Filas(BMCajas.Obtenervisualizarpolizaprovnc(idComprobante, Dia, 0)))["Id"]);
			BMCajas.modpartidaprovnc(idnc, "2101-901", "DEVOLUCION X", 90m, "C");
			// Authorizing the single note entry updates one row. Afterwards the entry shows its
			// modified 90 and is both authorized and generated.
			Assert.Equal(1L, Convert.ToInt64(Filas(BMCajas.autorizapolizaprovegresosnc(idComprobante, 1))[0]["Actualizadas"]));
			DataRow nc = Assert.Single(Filas(BMCajas.Obtenervisualizarpolizaprovnc(idComprobante, Dia, 1)));
			Assert.Equal(90m, (decimal)nc["Importe"]);
			Assert.Equal("1", nc["Autorizado"].ToString());
			Assert.Equal("1", nc["Generada"].ToString());
			Assert.Equal(1L, Convert.ToInt64(Filas(BMCajas.cancelarpartidaprovnc((uint)idnc))[0]["Eliminadas"]));
			Assert.Empty(Filas(BMCajas.Obtenervisualizarpolizaprovnc(idComprobante, Dia, 0)));
		}

		[Fact]
		public void CorteRealizadoYAutorizadoBloqueanCambios()
		{
			int idSucursal = Sucursal(out uint idMovimiento);
			uint idPago = Pago(idMovimiento, 1, 100m, Dia.AddHours(10));
			BMCajas.Realizarcorte(idSucursal, Dia);

			// Corte realizado: sólo quien tiene el permiso de modificar métodos de pago agrega o quita fichas.
			Sesion.IdEmpleado = Bd.Empleado(Privilegios.PERMISO_CAJA_ALTAFICHA);
			// With only the slip permission the call throws, and the message names the missing
			// payment-method permission.
			ZeionException error = Assert.Throws<ZeionException>(() => BMCajas.AltaFicha(idSucursal, Dia, 1, Dia, "EFECTIVO", 100m, "DEP", 0m));
			Assert.Contains(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO, error.Message);
			// Cancelling a slip is refused under the same permissions. The id points at no slip,
			// so only the throw is checked.
			Assert.Throws<ZeionException>(() => BMCajas.CancelarDetalleFicha(999999, idSucursal, Dia));
			Sesion.IdEmpleado = Bd.Empleado(Privilegios.PERMISO_CAJA_ALTAFICHA, Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
			BMCajas.AltaFicha(idSucursal, Dia, 1, Dia, "EFECTIVO", 100m, "DEP", 0m);
			Assert.Single(Filas(BMCajas.Obtenerfichasporcorte(idSucursal, Dia)));

			// Corte autorizado: nadie agrega fichas ni cambia el método de un pago.
			Sesion.IdEmpleado = 1;
			BMCajas.Autorizarcorte(idSucursal, Dia);
			error = Assert.Throws<ZeionException>(() => BMCajas.AltaFicha(idSucursal, Dia, 1, Dia, "EFECTIVO", 100m, "DEP", 0m));
			Assert.Equal("Ya se ha realizado el corte autorizado.", error.Message);
			// With the cut authorized, the method change throws and the payment keeps method 1.
			// The slip added before authorizing is still the only one.
			Assert.Throws<ZeionException>(() => BMCajas.Modificartipopago(idPago, 26, 0, idSucursal, Dia));
			Assert.Equal(1L, Convert.ToInt64(Bd.Valor("SELECT IdMetodoPago FROM Pagos WHERE Id = @p0", idPago)));
			Assert.Single(Filas(BMCajas.Obtenerfichasporcorte(idSucursal, Dia)));
		}
	}
}
