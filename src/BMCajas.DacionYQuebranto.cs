/*
 * Applies a cash-box amount to the pending credit instalments of an Ultracrédito sale, as either a
 * dación or a quebranto, and also offers payment cancellation and credit lookups. Both apply
 * methods first read the sale, its Ultracrédito sale receipt, its payments, and the movement's
 * branch and region over one connection. They then walk the pending credit instalments in
 * scheduled-date order, using up the amount and splitting the last instalment when only part of it
 * is covered. The dación path generates receipts and records the payments, the remainder and the
 * receipts in one transaction. It then reports each payment to the credit web service in a second
 * transaction that stores the returned web ids. The quebranto path does only the reporting step,
 * and the other methods check a privilege and delegate to DAPagos.
 */
#region

using System;
using System.Data.Common;
using System.Linq;
using TorrevelFacturas.WebserviceCrediErp;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;
using Pago = Evlatia.Entities.Pago;

#endregion

namespace Evlatia.DataLibrary
{
    /// <summary>
    ///     Negocio de Caja
    /// </summary>
    public partial class BMCajas
    {
        /// <summary>
        ///     Aplica un pago de cobranza al comprobante original en origen Ultracrédito por un importe dado
        /// </summary>
        /// <param name="idMovimiento">ID del movimiento de caja</param>
        /// <param name="idCredito">ID del cliente de ultracrédito</param>
        /// <param name="importe">Importe a aplicar</param>
        /// <returns>Pagos aplicados</returns>
        public static Pagos AplicarPagoUltracreditoPorImporteDacion(uint idMovimiento, uint idCredito, decimal importe)
        {
            // The privilege check runs before any data is read, and the user id it returns is
            // later stamped as ModificadoPor on every payment and receipt this method writes.
            var userId = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            Venta venta;
            uint idVenta;
            Comprobante comprobante = null;
            uint idComprobante;
            Pagos pagos = null;
            MovimientoCaja movimiento;
            Sucursal sucursal;
            Region region;
            // Every read happens on one plain connection that is closed before any write. The
            // values captured here are used after the using block ends.
            using (var cw = new ConnectionWrapper(Globales.ConnectionString))
            {
                var con = cw.Connection;
                venta = DAVentas.ObtenerVentaPorUltracredito(idCredito, con);
                if (venta == null) throw new ZeionException(Resources.VentaNoEncontradaNoPagoCredito);
                if (venta.Status != StatusVenta.Autorizada) throw new ZeionException(Resources.VentaNoAutorizadaNoPago);
                idVenta = venta.Id;
                //buscar el comprobante de venta
                var comprobantes = DAComprobantes.ObtenerPorVenta(idVenta, TipoComprobante.Venta, con);
                // Picks the first sale receipt that is both Generada and of Ultracrédito origin.
                // Its Serie, Folio and Status are later copied onto outgoing instalment receipts
                // and sent to the web service.
                foreach (var comp in comprobantes)
                    if (comp.Status == StatusComprobante.Generada && comp.Origen == OrigenComprobante.Ultracredito)
                    {
                        comprobante = comp;
                        idComprobante = comp.Id;
                        break;
                    }

                if (comprobante == null)
                    throw new ZeionException(
                        Resources.ComprobanteVentaNoEncontradoNoAplicarPAgo);

                //buscar pagos a cobranza pendientes de vencimiento
                pagos = DAPagos.ObtenerPorVenta(idVenta, con);

                // The movement gives the branch, and the branch gives the region whose IVA rate is
                // passed to receipt generation.
                movimiento = DAMovimientos.Obtener(idMovimiento, con);
                sucursal = DASucursales.ObtenerSucursal(movimiento.IdSucursal, con);
                region = DARegiones.ObtenerRegion(sucursal.IdRegion, con);
            }

            var iva = region.IVA;

            // Instalments are used up in order of earliest scheduled date, so an amount settles
            // earlier instalments before later ones.
            var pagosOrdenados = pagos.OrderBy(data => data.FechaProgramada);

            Pago pagoParcialidad = null;

            var pagosAplicar = new Pagos();
            var importeAplicar = importe;
            PagoCredito pagoCredito = null;

            // Example: importe 1500 against two pending instalments of 1000. The first is added
            // whole and the amount drops to 500. The second is split into 500 applied and a 500
            // remainder, and the amount becomes 0 (or -1000 after the subtraction below), so the
            // walk ends.
            foreach (var pago in pagosOrdenados)
            {

                // Stops once the amount is used up. The negative value left by the split branch
                // below also ends the loop here.
                if (importeAplicar <= 0)
                {
                    break;
                }

                // Only pending credit instalments take part. Other types or statuses are skipped
                // without reducing the amount.
                if (pago.Tipo == TipoPago.Credito && pago.Status == StatusPago.Pendiente)
                {

                    pagosAplicar.Add(pago);

                    var importePago = pago.Importe;
                    // When the instalment is larger than what is left, it is split. The instalment
                    // keeps the covered part, and a new unsaved payment (Id 0) holds the uncovered
                    // rest with the same scheduled date and type. At most one split happens,
                    // because the amount is zeroed here.
                    if (importePago > importeAplicar)
                    {
                        pagoParcialidad = new Pago
                        {
                            Id = 0,
                            IdVenta = idVenta,
                            FechaProgramada = pago.FechaProgramada,
                            IdMetodoPago = 26, //Ajuste financiero (por definir para DACIÓN)
                            Importe = importePago - importeAplicar,
                            Tipo = pago.Tipo
                        };

                        // The instalment's Importe is changed in memory, so the reduced amount is
                        // what gets recorded, receipted and reported to the web service.
                        pago.Importe = importeAplicar;
                        importeAplicar = 0;

                        // Looks up the credit linked to the split instalment so the remainder can
                        // be attached to it later. When there is none, the loop ends at once.
                        pagoCredito =  DAPagos.ObtenerCreditoPorCobranza(pago.Id);
                        if(pagoCredito == null)
							break;
                    }

                    // After a split, this subtracts the full original instalment from zero. The
                    // resulting negative amount stops the next iteration.
                    importeAplicar -= importePago;
                }
            }

            // folio is passed by reference, so each GenerarComprobantePorPago call starts from
            // whatever value the previous call left, beginning at 0.
            var folio = 0;
            foreach (var pago in pagosAplicar)
            {
                // Receipts are built before the transaction opens. The save loop further down
                // writes whatever receipt each payment then carries in Comprobante.
                GenerarComprobantePorPago(movimiento, sucursal, pago, iva, ref folio, comprobante);
            }

            // The first transaction records the applied payments, the remainder and their receipts
            // together. Any exception inside it leaves Commit unreached, so none of these writes
            // are committed.
            using (var tw = new TransactionWrapper(Globales.ConnectionString))
            {
                var conn = tw.Connection;
                var trans = tw.Transaction;
                foreach (var pago in pagosAplicar)
                {
                    pago.ModificadoPor = userId;
                    // A false result aborts the whole transaction with a message naming the
                    // payment id, its payment method and its amount.
                    if (!DAPagos.AplicarDacion(idMovimiento, pago, conn, trans))
                    {
                        var metodo = DAMetodosPago.Obtener(pago.IdMetodoPago, conn);
                        throw new ZeionException(Resources.PagoNoAplicadoNoContinuar,
                            pago.Id, metodo.Nombre, pago.Importe);
                    }
                }
                // The remainder is inserted as a new payment. Its Id is read right after the
                // insert to link it to the credit, so the insert must come before
                // AsignarPagoCobranzaACredito.
                if (pagoParcialidad != null)
                {
                    if (!DAPagos.InsertarPago(pagoParcialidad, userId, conn, trans))
                    {
                        var metodo = DAMetodosPago.Obtener(pagoParcialidad.IdMetodoPago, conn);
                        throw new ZeionException(Resources.PagoSobranteNoInsertado, metodo.Nombre,
                            pagoParcialidad.Importe);
					}
					// The remainder is linked only when the split instalment had a credit in the
					// lookup above.
					if(pagoCredito != null)
						DAPagos.AsignarPagoCobranzaACredito(pagoParcialidad.Id, pagoCredito.Id, false, userId, conn, trans);
				}

                foreach (var pago in pagosAplicar)
                {
                    // Payments that carry no receipt are skipped.
                    var comprobanteParcialidad = pago.Comprobante;
                    if(comprobanteParcialidad == null)
                        continue;

                    // Only the first concept of the receipt is kept. It is saved after the receipt
                    // because it needs the receipt's Id.
                    Concepto concepto = null;
                    var conceptos = comprobanteParcialidad.Conceptos;
                    if(conceptos != null && conceptos.Count > 0)
                        concepto = conceptos[0];

                    comprobanteParcialidad.ModificadoPor = userId;

                    if (!DAComprobantes.Guardar(comprobanteParcialidad, conn, trans))
                        throw new ZeionException(Resources.ComprobantePagoParcialNoGuardado);

                    // idComprobante is reused here to hold the Id of the instalment receipt just
                    // saved.
                    idComprobante = comprobanteParcialidad.Id;
                    if (concepto != null)
                    {
                        concepto.IdComprobante = idComprobante;
                        DAComprobantes.Guardar(concepto, conn, trans);

                        if(conceptos == null)
                            conceptos = new Conceptos();
                        if(conceptos.Count < 1)
                            conceptos.Add(concepto);
                        comprobanteParcialidad.Conceptos = conceptos;
                    }

                    // Only outgoing receipts are linked back to the instalment. They carry
                    // the serie, folio and status of the original sale receipt.
                    if (comprobanteParcialidad.Tipo == TipoComprobante.Egreso)
                    {
                        DAPagos.AsociarComprobanteParcialidad(pago.Id, idComprobante, comprobante.Serie,
                            comprobante.Folio, comprobante.Status, conn, trans);
                    }
                }

                tw.Commit();
            }
            // A second, separate transaction reports the payments to the credit web service. It
            // starts only after the first one has committed, so a failure here leaves the local
            // application in place.
            using (var tw = new TransactionWrapper(Globales.ConnectionString))

            {
            // The cession record supplies Solicitud, which is sent both as the credit reference
            // and as the invoice.
            CesionCliente cesionCliente = ObtenerCreditosrealPorVenta(venta.Id);
            var conn = tw.Connection;
            var trans = tw.Transaction;
            foreach (var pago in pagosAplicar)
            {
            // pagosAplicar holds only credit payments, by the selection above, so every one of
            // them is reported.
            if (pago.Tipo == TipoPago.Credito)
            {

                    #region credito real        

                    // A new SOAP client and request are built for each payment, authenticated with
                    // the user name and key configured in Globales.
                    WSEvlatiaCrediErpSoapClient objClienteSoapCreditoReal = new WSEvlatiaCrediErpSoapClient();


                    WSAddPagoRequest objBodyRequestCreditoReal = new WSAddPagoRequest();


                    objBodyRequestCreditoReal.AuthHeader = new AuthHeader();
                    objBodyRequestCreditoReal.Input = new TorrevelFacturas.WebserviceCrediErp.Pago();

                    objBodyRequestCreditoReal.AuthHeader.UsuarioClave = Globales.CrediErpClave;
                    objBodyRequestCreditoReal.AuthHeader.UsuarioNombre = Globales.CrediErpUsuario;

                    wsPago WebAdd = new wsPago();
                    // The sale receipt's serie and folio identify the sale, and the amount sent is
                    // the possibly reduced instalment. The remainder is not yet in pagosAplicar
                    // here, so it is not reported.
                    objBodyRequestCreditoReal.Input.sRefCredito = cesionCliente.Solicitud;
                    objBodyRequestCreditoReal.Input.sSerie = comprobante.Serie;
                    objBodyRequestCreditoReal.Input.sFolio = Convert.ToString(comprobante.Folio);
                    objBodyRequestCreditoReal.Input.sFactura = cesionCliente.Solicitud;
                    objBodyRequestCreditoReal.Input.nImporte = pago.Importe;
                    objBodyRequestCreditoReal.Input.dFechaCobro = pago.FechaPago;
                    // The dación request uses transaction type 29 and payment type 4. The
                    // quebranto method sends the same request with payment type 3.
                    objBodyRequestCreditoReal.Input.nIdTipoTransaccionPago = 29;
                    objBodyRequestCreditoReal.Input.nIdTipoPago = 4;

                    // The call is synchronous and runs inside the open transaction. An exception
                    // from it leaves Commit unreached, so no web ids from this pass are committed.
                    WebAdd = objClienteSoapCreditoReal.WSAddPago(objBodyRequestCreditoReal.AuthHeader, objBodyRequestCreditoReal.Input);
                   
                    // The web payment id is stored only when the service reports success; the
                    // ids are committed together after the loop. Payments the service does not
                    // accept keep no web id.
                    if (WebAdd.Estatus == true)
                    {
                            DAPagos.PagosActualizaridpagoweb(pago.Id, WebAdd.nIdPago, conn, trans);
                    }

                        #endregion credito real
                    }                  

                    
                }
                tw.Commit();
            }            

            // The remainder is appended only to the returned list, after both transactions.
            // Callers therefore get the covered instalments followed by the uncovered remainder.
            if (pagoParcialidad != null)
                pagosAplicar.Add(pagoParcialidad);

            return pagosAplicar;
        }

        

        /// <summary>
        /// Repeats the dación method's loading, ordering and splitting, but stops after choosing
        /// the instalments. No receipts are generated, no payment or remainder is written locally,
        /// and only the web ids are stored.
        /// </summary>
        public static Pagos AplicarPagoUltracreditoPorImportequebranto(uint idMovimiento, uint idCredito, decimal importe)
        {
            var userId = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            Venta venta;
            uint idVenta;
            Comprobante comprobante = null;
            uint idComprobante;
            Pagos pagos = null;
            MovimientoCaja movimiento;
            Sucursal sucursal;
            Region region;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString))
            {
                var con = cw.Connection;
                venta = DAVentas.ObtenerVentaPorUltracredito(idCredito, con);
                if (venta == null) throw new ZeionException(Resources.VentaNoEncontradaNoPagoCredito);
                if (venta.Status != StatusVenta.Autorizada) throw new ZeionException(Resources.VentaNoAutorizadaNoPago);
                idVenta = venta.Id;
                //buscar el comprobante de venta
                var comprobantes = DAComprobantes.ObtenerPorVenta(idVenta, TipoComprobante.Venta, con);
                foreach (var comp in comprobantes)
                    if (comp.Status == StatusComprobante.Generada && comp.Origen == OrigenComprobante.Ultracredito)
                    {
                        comprobante = comp;
                        idComprobante = comp.Id;
                        break;
                    }

                if (comprobante == null)
                    throw new ZeionException(
                        Resources.ComprobanteVentaNoEncontradoNoAplicarPAgo);

                //buscar pagos a cobranza pendientes de vencimiento
                pagos = DAPagos.ObtenerPorVenta(idVenta, con);

                movimiento = DAMovimientos.Obtener(idMovimiento, con);
                sucursal = DASucursales.ObtenerSucursal(movimiento.IdSucursal, con);
                region = DARegiones.ObtenerRegion(sucursal.IdRegion, con);
            }

            var iva = region.IVA;

            var pagosOrdenados = pagos.OrderBy(data => data.FechaProgramada);

            Pago pagoParcialidad = null;

            var pagosAplicar = new Pagos();
            var importeAplicar = importe;

            PagoCredito pagoCredito = null;

            // Splitting here only changes amounts in memory. The reduced Importe reaches only the
            // web request, and the remainder appears only in the returned list.
            foreach (var pago in pagosOrdenados)
            {
                if (importeAplicar <= 0)
                {
                    break;
                }

                if (pago.Tipo == TipoPago.Credito && pago.Status == StatusPago.Pendiente)
                {
                    pagosAplicar.Add(pago);

                    var importePago = pago.Importe;
                    if (importePago > importeAplicar)
                    {

                        pagoParcialidad = new Pago
                        {
                            Id = 0,
                            IdVenta = idVenta,
                            FechaProgramada = pago.FechaProgramada,
                            IdMetodoPago = 26, //Ajuste financiero (por definir para DACIÓN)
                            Importe = importePago - importeAplicar,
                            Tipo = pago.Tipo
                        };

                        pago.Importe = importeAplicar;
                        importeAplicar = 0;

                        pagoCredito = DAPagos.ObtenerCreditoPorCobranza(pago.Id);
                        if (pagoCredito == null)
                            break;
                    }

                    importeAplicar -= importePago;
                }
            }
            // Each selected credit payment is reported with the same request fields as in the
            // dación method. All returned web ids are committed together at the end.
            using (var tw = new TransactionWrapper(Globales.ConnectionString))

            {
                CesionCliente cesionCliente = ObtenerCreditosrealPorVenta(venta.Id);
                var conn = tw.Connection;
                var trans = tw.Transaction;
                foreach (var pago in pagosAplicar)
                {
                if (pago.Tipo == TipoPago.Credito)
                {

                    #region credito real        

                    WSEvlatiaCrediErpSoapClient objClienteSoapCreditoReal = new WSEvlatiaCrediErpSoapClient();


                    WSAddPagoRequest objBodyRequestCreditoReal = new WSAddPagoRequest();


                    objBodyRequestCreditoReal.AuthHeader = new AuthHeader();
                    objBodyRequestCreditoReal.Input = new TorrevelFacturas.WebserviceCrediErp.Pago();

                    objBodyRequestCreditoReal.AuthHeader.UsuarioClave = Globales.CrediErpClave;
                    objBodyRequestCreditoReal.AuthHeader.UsuarioNombre = Globales.CrediErpUsuario;

                    wsPago WebAdd = new wsPago();
                    objBodyRequestCreditoReal.Input.sRefCredito = cesionCliente.Solicitud;
                    objBodyRequestCreditoReal.Input.sSerie = comprobante.Serie;
                    objBodyRequestCreditoReal.Input.sFolio = Convert.ToString(comprobante.Folio);
                    objBodyRequestCreditoReal.Input.sFactura = cesionCliente.Solicitud;
                    objBodyRequestCreditoReal.Input.nImporte = pago.Importe;
                    objBodyRequestCreditoReal.Input.dFechaCobro = pago.FechaPago;
                    objBodyRequestCreditoReal.Input.nIdTipoTransaccionPago = 29;
                    // Payment type 3 is the only field that differs from the dación request.
                    objBodyRequestCreditoReal.Input.nIdTipoPago = 3;

                    WebAdd = objClienteSoapCreditoReal.WSAddPago(objBodyRequestCreditoReal.AuthHeader, objBodyRequestCreditoReal.Input);                       
                    // As in the other method, the web id is saved only on a successful response
                    // and committed after the loop.
                    if (WebAdd.Estatus == true)
                    {
                            DAPagos.PagosActualizaridpagoweb(pago.Id, WebAdd.nIdPago, conn, trans);
                        }
                        

                    #endregion credito real
                    }


                }
                tw.Commit();
            }

            // Because nothing was inserted, the returned remainder still has Id 0.
            if (pagoParcialidad != null)
                pagosAplicar.Add(pagoParcialidad);

            return pagosAplicar;
        }

        /// <summary>
        ///     Método para cancelar un pago
        /// </summary>
        /// <param name="idPago">ID del pago</param>
        /// <param name="observaciones">Observaciones</param>
        /// <returns>Pago cancelado</returns>
        public static Pago CancelarPago(uint idPago, string observaciones)
        {
            // Cancelling requires the base permission. An already applied payment also needs a
            // second permission, and the user id from that check replaces the first.
            var userId = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CANCELAR_PAGOS);
            var pago = DAPagos.Obtener(idPago);
            if (pago == null)
                throw new ZeionException(Resources.PagoNoLocalizado);
            // Cancelling a payment that is already cancelled returns it unchanged, without the
            // applied-payment check.
            if (pago.Status == StatusPago.Cancelado)
                return pago;
            if (pago.Status == StatusPago.Aplicado)
                userId = Privilegios.ValidarPermiso(
                    Privilegios.PERMISO_CAJA_CANCELAR_PAGOS_APLICADOS);
            return DAPagos.Cancelar(idPago, observaciones, userId);
        }

        /// <summary>
        ///     Método para obtener el crédito un pago
        /// </summary>
        /// <param name="idPago">ID del pago</param>
        /// <returns>Crédito del pago</returns>
        public static PagoCredito ObtenerCredito(uint idPago)
        {
            // The returned user id is not needed here; only the permission gate matters.
            Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_CONSULTA_PAGOS_CREDITOS);
            return DAPagos.ObtenerCredito(idPago);
        }

        /// <summary>
        ///     Método para obtener créditos de cobranza por venta
        /// </summary>
        /// <param name="idVenta">ID de la venta a buscar</param>
        /// <param name="status">Status programados</param>
        /// <returns>Lista de créditos</returns>
        public static PagosCreditos ObtenerCreditosPorVenta(uint idVenta,
            StatusPagoCredito status = StatusPagoCredito.Programado)
        {
            // Unlike the other lookups in this class, this one checks no privilege.
            return DAPagos.ObtenerCreditosPorVenta(idVenta, status);
        }

        public static CesionCliente ObtenerCreditosrealPorVenta(uint idVenta,
    StatusPagoCredito status = StatusPagoCredito.Programado)
        {
            // Returns the cession record whose Solicitud both apply methods send to the web
            // service as reference and invoice.
            return DAPagos.ObtenerCreditosrealPorVenta(idVenta);
        }

        /// <summary>
        ///     Método para obtener créditos de cobranza
        /// </summary>
        /// <param name="idCreditoCliente">ID del cliente de crédito</param>
        /// <param name="fechaPagoInicial">Rango de fecha inicial</param>
        /// <param name="fechaPagoFinal">Rango de fecha final</param>
        /// <param name="fechaVencimientoInicial">Rango de fecha de vencimiento</param>
        /// <param name="fechaVencimientoFinal">Rango de fecha de vencimiento final</param>
        /// <param name="status">Estatus del pago de crédito</param>
        /// <returns>Lista de pagos</returns>
        public static PagosCreditos ObtenerCreditos(uint idCreditoCliente, DateTime fechaPagoInicial,
            DateTime fechaPagoFinal, DateTime fechaVencimientoInicial, DateTime fechaVencimientoFinal,
            StatusPagoCredito status = StatusPagoCredito.Programado)
        {
            // The date ranges and status are passed to DAPagos as given, with no check on their
            // order.
            Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_CONSULTA_PAGOS_CREDITOS);
            return DAPagos.ObtenerCreditos(idCreditoCliente, fechaPagoInicial, fechaPagoFinal, fechaVencimientoInicial,
                fechaVencimientoFinal, status);
        }
    }
}
