/*
 * Applies payments on credit sales to a cash movement and creates the tax receipts (comprobantes)
 * that go with them. Both public payment methods work in three phases: they read the payment,
 * sale, parent sale receipt, branch and region over a plain connection; they work out IVA and any
 * unpaid remainder in memory; then they write everything inside one transaction that commits only
 * at the end. AplicarPagoUltracredito applies a single scheduled payment, possibly in part.
 * AplicarPagoUltracreditoPorImporte spreads a lump amount over the sale's open payments and uses
 * GenerarComprobantePorPago to attach a receipt to each one. mandarsms sends a text message that
 * carries an amount.
 */
using System;
using System.Linq;
using ApalachesFacturas.ServiceReference2;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary
{
    public partial class BMCajas
    {

        #region Pagos

        /// <summary>
        /// Applies one scheduled payment, fully or in part, to cash movement idMovimiento. It
        /// returns the applied payment first, followed by a newly created payment for any unpaid
        /// remainder. Only Id and Importe are read from the incoming pago; type, sale, date and
        /// original amount come from the stored record.
        /// </summary>
        public static Pagos AplicarPagoUltracredito(uint idMovimiento, Pago pago)
        {
            // The permission check runs before any data is read. The id it returns is stamped as
            // ModificadoPor on the payment, the receipt and the concept.
            var idPrivilegioUsado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            #region Obtener datos del pago
            Venta venta;
            MovimientoCaja movimiento;
            Region region;
            Sucursal suc;
            Comprobante comprobantePadre = null;
            string serie;
            uint idCraPago;
            uint idPago;
            uint idVenta;
            TipoPago tipo;
            decimal importeOriginal;
            decimal importeSolicitado;
            DateTime fechaProgramada;
            PagoCredito cobranza = null;

            using (var cw = new ConnectionWrapper(Globales.ConnectionString))
            {
                var conn = cw.Connection;

                idPago = pago.Id;
                // The stored record, not the caller's object, decides the status checks and the
                // amount limits below.
                var pagoOriginal = DAPagos.Obtener(idPago, conn);
                if (pagoOriginal == null) throw new ZeionException(Resources.PagoNoLocalizado);
                if (pagoOriginal.Status == StatusPago.Cancelado) throw new ZeionException(Resources.PagoCancelado);
                // An already finalized payment is returned unchanged and nothing is written.
                // Calling the method again on the same payment therefore has no effect.
                if (pagoOriginal.Status == StatusPago.Finalizado)
                {
                    var anterior = new Pagos();
                    anterior.Add(pagoOriginal);
                    return anterior;
                }

                tipo = pagoOriginal.Tipo;
                idVenta = pagoOriginal.IdVenta;
                fechaProgramada = pagoOriginal.FechaProgramada;
                importeOriginal = pagoOriginal.Importe;
                importeSolicitado = pago.Importe;
                // Equal amounts are allowed and mean a full payment. Anything larger is rejected,
                // so the remainder computed later is never negative.
                if (importeSolicitado > importeOriginal) throw new ZeionException(Resources.ImportePagoMayorOriginalNoAplicar, importeSolicitado, importeOriginal);
                venta = DAVentas.ObtenerVenta(idVenta, false, conn);
                if (venta == null) throw new ZeionException(Resources.VentaNoExiste);
                if (venta.Status != StatusVenta.Autorizada) throw new ZeionException(Resources.VentaNoAutorizadaNoPago);
                var comprobantesVenta = DAComprobantes.ObtenerPorVenta(idVenta, TipoComprobante.Ingreso, conn);
                // The parent receipt is the first emitted Ingreso receipt whose origin is the
                // sale. Its address, business name and, for PPD, its serie, folio and status are
                // copied onto the new receipt.
                foreach (var craComprobante in comprobantesVenta)
                {
                    if (craComprobante.Status == StatusComprobante.Emitido && craComprobante.Origen == OrigenComprobante.Venta)
                    {
                        comprobantePadre = craComprobante;
                        idCraPago = craComprobante.Id;
                        break;
                    }
                }
                if (comprobantePadre == null) throw new ZeionException(Resources.ComprobanteVentaNoEncontradoNoAplicarPAgo);

                // The movement supplies the branch and the cash register, and the series lookup
                // depends on both.
                movimiento = DAMovimientos.Obtener(idMovimiento, conn);
                suc = DASucursales.ObtenerSucursal(movimiento.IdSucursal, conn);
                TipoComprobante cbteTipo;
				// A PPD payment needs a series for Egreso receipts. Every other type needs an
				// Ingreso series, which matches the receipt types built in the switch below.
				if (tipo == TipoPago.Pago_PPD)
				{
					cbteTipo = TipoComprobante.Egreso;
				}
				else
				{
					cbteTipo = TipoComprobante.Ingreso;
				}
				
                serie = DACajas.ObtenerSerie(movimiento.IdCaja, cbteTipo, conn);
                if (serie == null) throw new ZeionException(Resources.SerieCajaNoEncontrada, suc.Nombre, cbteTipo.ToString());
                region = DARegiones.ObtenerRegion(suc.IdRegion, conn);
                // This is non-null when the payment belongs to a collection credit. The remainder
                // payment is later assigned to that same credit.
                cobranza = DAPagos.ObtenerCreditoPorCobranza(idPago, conn);
            }

            #endregion


            // region.IVA is a fraction, not a percentage; the formulas below add it to one. For
            // example, 0.16 gives a divisor of 1.16.
            var ivaPercentage = region.IVA;

            // One timestamp is used for both the payment date and the receipt date, so the two
            // match.
            var now = DateTime.Now;
            pago.FechaPago = now;
            pago.ModificadoPor = idPrivilegioUsado;

            Comprobante comprobante = null;
            Concepto concepto = null;
            importeSolicitado = pago.Importe;
            // The IVA is taken out of a gross amount. For example, 116 at 0.16 gives 116 / 1.16 ×
            // 0.16 = 16.00, and the receipt subtotal becomes 100.00.
            var ivaPago = Math.Round(importeSolicitado / (ivaPercentage + Decimal.One) * ivaPercentage, 2);
            Pago pagoRestante = null;
            // Example: a 500 payment paid with 300 leaves 200. That 200 becomes a new payment with
            // the same sale, scheduled date, method and type.
            var importeRestante = importeOriginal - importeSolicitado;
            // A remainder of one cent or less is dropped and no new payment is created.
            if (importeRestante > 0.01m)
            {
                pagoRestante = new Pago
                               {
                                   Id = 0, // crear nuevo
                                   IdVenta = idVenta,
                                   FechaProgramada = fechaProgramada,
                                   IdMetodoPago = pago.IdMetodoPago,
                                   Importe = importeRestante,
                                   Tipo = tipo
                               };
            }
			
            // Only PPD, PUE and monthly payments get a receipt. For any other type comprobante
            // stays null, so only the payment and any remainder are saved.
            switch (tipo)
            {
                // A PPD payment produces an Egreso receipt with origin Pago and no concept line.
                // It is linked to the parent receipt after it is saved.
                case TipoPago.Pago_PPD: // PPD
                    comprobante = new Comprobante
                                  {
                                      Fecha = now,
                                      Folio = 0,
                                      Serie = serie,
                                      IdDireccion = comprobantePadre.IdDireccion,
                                      IdMovimiento = idMovimiento,
                                      IdRazonSocial = comprobantePadre.IdRazonSocial,
                                      IdVenta = idVenta,
                                      Importe = importeSolicitado,
                                      Impuesto = ivaPago,
                                      Intereses = Decimal.Zero,
                                      ModificadoPor = idPrivilegioUsado,
                                      Observaciones = String.Empty,
                                      Origen = OrigenComprobante.Pago,
                                      PorcentajeImpuesto = ivaPercentage,
                                      PorcentajeInteres = Decimal.Zero,
                                      PrimerPago = Decimal.Zero,
                                      Subtotal = importeSolicitado - ivaPago,
                                      Tipo = TipoComprobante.Egreso
                                  };
                    break;
				// PUE and monthly payments produce an Ingreso receipt with origin Ultracredito. It
				// carries one concept line for the configured article, with the full amount and
				// its IVA.
				case TipoPago.Pago_PUE: // PUE
				case TipoPago.PagoMensual:
                    comprobante = new Comprobante
                                  {
                                      Fecha = now,
                                      Folio = 0,
                                      Serie = serie,
                                      IdDireccion = comprobantePadre.IdDireccion,
                                      IdMovimiento = idMovimiento,
                                      IdRazonSocial = comprobantePadre.IdRazonSocial,
                                      IdVenta = idVenta,
                                      Importe = importeSolicitado,
                                      Impuesto = ivaPago,
                                      Intereses = Decimal.Zero,
                                      ModificadoPor = idPrivilegioUsado,
                                      Observaciones = String.Empty,
                                      Origen = OrigenComprobante.Ultracredito,
                                      PorcentajeImpuesto = ivaPercentage,
                                      PorcentajeInteres = Decimal.Zero,
                                      PrimerPago = Decimal.Zero,
                                      Subtotal = importeSolicitado - ivaPago,
                                      Tipo = TipoComprobante.Ingreso
                                  };
                    concepto = new Concepto
                               {
                                   Cantidad = 1,
                                   IdArticulo = Globales.ArticuloUltracreditoCargoAdicional,
                                   ImporteTotal = importeSolicitado,
                                   IVA = ivaPago,
                                   ModificadoPor = idPrivilegioUsado,
                                   OrigenPrecio = OrigenPrecio.PrecioEspecial,
                                   Tipo = TipoArticulo.ServicioVenta
                               };
                    break;
            }

            // Every write below shares one transaction. Commit is reached only when no step has
            // thrown.
            using (var tw = new TransactionWrapper(Globales.ConnectionString))
            {
                var conn = tw.Connection;
                var trx = tw.Transaction;
                #region Guardar pagos
                // The payment is applied first. If this fails, the method throws before any
                // remainder or receipt is written.
                var exito = DAPagos.Aplicar(idMovimiento, pago, conn, trx);
                if (!exito) throw new ZeionException(Resources.PagoNoAplicadoNoContinuar);
                if (exito)
                {
                    // The remainder is inserted as a new record; its Id of 0 marks it as new.
                    // Whatever Id InsertarPago sets on it is what the collection-credit link uses.
                    if (pagoRestante != null)
                    {
                        if (!DAPagos.InsertarPago(pagoRestante, idPrivilegioUsado, conn, trx)) throw new ZeionException(Resources.PagoNoInsertado);
                        if (cobranza != null)
                            DAPagos.AsignarPagoCobranzaACredito(pagoRestante.Id, cobranza.Id, false, idPrivilegioUsado, conn, trx);
                    } 
                }
                #endregion
                #region Guardar comprobantes
                // Folio 0 is what the receipt is built with before it is saved. Guardar is
                // expected to set comprobante.Id, which the concept and the link below depend on.
                if (exito && comprobante != null)
                {
                    // Guardar comprobante
                    if (!DAComprobantes.Guardar(comprobante, conn, trx))
                        throw new ZeionException(Resources.ComprobantePagoParcialNoGuardado);

                    idCraPago = comprobante.Id;

                    // The concept can only point at its receipt after the receipt has an Id, so it
                    // is saved second. It is also added to the in-memory receipt so the caller
                    // sees it.
                    if (concepto != null)
                    {
                        // Agregar relación del ingreso con el concepto

                        concepto.IdComprobante = idCraPago;
                        DAComprobantes.Guardar(concepto, conn, trx);
                        if (comprobante.Conceptos == null) comprobante.Conceptos = new Conceptos();
                        comprobante.Conceptos.Add(concepto);
                    }

                    // Only PPD payments produce Egreso receipts here. The link records the
                    // payment, the new receipt, and the parent receipt's serie, folio and status.
                    if (comprobante.Tipo == TipoComprobante.Egreso)
                    {
                        DAPagos.AsociarComprobanteParcialidad(idPago, idCraPago, comprobantePadre.Serie, comprobantePadre.Folio, comprobantePadre.Status, conn, trx);
                    }
                }
                #endregion
                // The receipt is attached to the payment object that is returned. For payment
                // types without a receipt this sets null.
                pago.Comprobante = comprobante;
                tw.Commit();
            }

            var temporal = new Pagos();
            temporal.Add(pago);
            if (pagoRestante != null) temporal.Add(pagoRestante);

            return temporal;
        }

        /// <summary>
        /// Builds an unsaved receipt for one payment and stores it on pago.Comprobante as well as
        /// returning it. The receipt type depends on the payment type and on the statuses of the
        /// sale's other payments. segundos is advanced by one on every call, so receipts built in
        /// one batch get increasing timestamps. Passing original takes the address and business
        /// name from that receipt; otherwise they are loaded from the sale.
        /// </summary>
        private static Comprobante GenerarComprobantePorPago(MovimientoCaja movimiento, Sucursal sucursal, Pago pago, decimal ivaPercentage, ref int segundos, Comprobante original = null)
        {
            var importe = pago.Importe;
            // This is the same gross-to-IVA split as the single payment method, written another
            // way. 116 at 0.16 gives 116 − 100 = 16.00.
            var impuesto = Math.Round(importe - (importe / (Decimal.One + ivaPercentage)), 2);
			
            TipoComprobante tipo;
			
            switch (pago.Tipo)
            {
                // For PPD, an Ingreso is issued if any payment of the sale is still Autorizado,
                // otherwise an Egreso. The lookup reads the sale's payments without the caller's
                // connection or transaction.
                case TipoPago.Pago_PPD:
                    if (DAPagos.ObtenerPorVenta(pago.IdVenta).Exists(p => p.Status == StatusPago.Autorizado))
                        tipo = TipoComprobante.Ingreso;
                    else
                        tipo = TipoComprobante.Egreso;
                    break;
                case TipoPago.Devolucion:
                    tipo = TipoComprobante.NotaCredito;
                    break;
				// For any other type, an Egreso is issued if any payment of the sale is already
				// Aplicado, otherwise an Ingreso. In the amount-based flow this runs before the
				// transaction applies the batch, so it sees statuses from before the batch.
				default:
                    if (DAPagos.ObtenerPorVenta(pago.IdVenta).Exists(p => p.Status == StatusPago.Aplicado))
                        tipo = TipoComprobante.Egreso;
                    else
                        tipo = TipoComprobante.Ingreso;
                    break;
            }

            // A missing series for the chosen receipt type stops the process. The error reports
            // the branch name and the receipt type.
            var serie = DACajas.ObtenerSerie(movimiento.IdCaja, tipo);
            if (serie == null) throw new ZeionException(Resources.SerieCajaNoEncontrada, sucursal.Nombre, tipo.ToString());

            Venta venta = null;

            // The sale is loaded only when no original receipt is given. If neither exists,
            // address and business name fall back to 0.
            if (original == null)
            {
                venta = (Venta) BMVentas.ObtenerVenta(pago.IdVenta);
            }

            Concepto concepto = null; // Se usa para ligar a un concepto si es una venta (generalmente un servicio venta)

            // Origin precedence works like this: an Autorizado payment gives PagoAutorizado.
            // Otherwise PPD, Ventanilla and Liquidacion give Pago, Devolucion gives Devolucion,
            // and anything else gives Abono.
            var comprobanteNuevo = new Comprobante
                                   {
                                       Fecha = DateTime.Now.AddSeconds(segundos++), // AddSeconds(counter++) para que no queden iguales los comprobantes
                                       Folio = 0,
                                       Serie = serie,
                                       IdDireccion = original != null ? original.IdDireccion : venta != null ? venta.IdDireccion : 0,
                                       IdMovimiento = movimiento.Id,
                                       IdRazonSocial = original != null ? original.IdRazonSocial : venta != null ? venta.IdRazonSocial : 0,
                                       IdVenta = pago.IdVenta,
                                       Importe = importe,
                                       Impuesto = impuesto,
                                       Intereses = Decimal.Zero,
                                       Observaciones = String.Empty,
                                       Origen = pago.Status == StatusPago.Autorizado ? OrigenComprobante.PagoAutorizado : 
									   			(pago.Tipo == TipoPago.Pago_PPD || pago.Tipo == TipoPago.Ventanilla || pago.Tipo == TipoPago.Liquidacion) ? OrigenComprobante.Pago : 
												pago.Tipo == TipoPago.Devolucion ? OrigenComprobante.Devolucion : OrigenComprobante.Abono,
                                       PorcentajeImpuesto = ivaPercentage,
                                       PorcentajeInteres = Decimal.Zero,
                                       PrimerPago = Decimal.Zero,
                                       Subtotal = importe - impuesto,
                                       Tipo = tipo
                                   };
            // Only monthly and PUE payments get a concept line. Its Id and receipt link are filled
            // in when the caller saves it.
            if (pago.Tipo == TipoPago.PagoMensual || pago.Tipo == TipoPago.Pago_PUE)
            {
                comprobanteNuevo.Conceptos = new Conceptos();
                concepto = new Concepto
                           {
                               Cantidad = 1,
                               IdArticulo = Globales.ArticuloUltracreditoCargoAdicional,
                               ImporteTotal = importe,
                               IVA = impuesto,
                               OrigenPrecio = OrigenPrecio.PrecioEspecial,
                               Tipo = TipoArticulo.ServicioVenta
                           };
                comprobanteNuevo.Conceptos.Add(concepto);
            }
            // The caller in this file ignores the return value and reads the receipt back from the
            // payment, so this assignment is what matters.
            pago.Comprobante = comprobanteNuevo;
            return comprobanteNuevo;
        }

        /// <summary>
        /// Spreads a lump amount over the open payments of the sale tied to credit idCredito,
        /// oldest scheduled date first. It splits the last payment it touches when the amount runs
        /// out, applies them all in one transaction, and returns the touched payments followed by
        /// any remainder. IdMetodo becomes the method of every touched payment. IdBanco is stored
        /// as the destination bank on the cheque records.
        /// </summary>
        public static Pagos AplicarPagoUltracreditoPorImporte(uint idMovimiento, uint idCredito, decimal importe, uint IdMetodo, uint IdBanco)
        {

            #region Obtener datos del pago

            var idPrivilegioUsado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            Venta venta;
            MovimientoCaja movimiento;
            Region region;
            Sucursal suc;
            Comprobante comprobantePadre = null;
            uint idCraPago;
            uint idVenta;
            Pagos pagos = null;
            PagoCredito cobranza = null;
            CesionCliente cesion=new CesionCliente();
            using (var cw = new ConnectionWrapper(Globales.ConnectionString))
            {
                var conn = cw.Connection;
                venta = DAVentas.ObtenerVentaPorUltracredito(idCredito,conn);
                if (venta == null) throw new ZeionException(Resources.VentaNoEncontradaNoPagoCredito);
                if (venta.Status != StatusVenta.Autorizada) throw new ZeionException(Resources.VentaNoAutorizadaNoPago);

                // The Solicitud of this record is used after commit to generate an order for the
                // credit.
                cesion = ObtenerCreditosrealPorVenta(venta.Id, 0);

                //inicio Obtener comprobante para ligar
                idVenta = venta.Id;
                var comprobantesVenta = DAComprobantes.ObtenerPorVenta(idVenta, TipoComprobante.Ingreso, conn);
                foreach (var craComprobante in comprobantesVenta)
                {
                    // Unlike the single-payment method, a cancelled sale receipt is also accepted
                    // as the parent here. The first matching receipt wins.
                    if ((craComprobante.Status == StatusComprobante.Emitido || craComprobante.Status == StatusComprobante.Cancelado) && craComprobante.Origen == OrigenComprobante.Venta)
                    {
                        comprobantePadre = craComprobante;
                        idCraPago = craComprobante.Id;
                        break;
                    }
                }
                if (comprobantePadre == null) throw new ZeionException(Resources.ComprobanteVentaNoEncontradoNoAplicarPAgo);
                //fin

                //inicio Obtener pagos de al venta
                pagos = DAPagos.ObtenerPorVenta(idVenta, conn);
                //fin

                movimiento = DAMovimientos.Obtener(idMovimiento, conn);
                suc = DASucursales.ObtenerSucursal(movimiento.IdSucursal, conn);
                region = DARegiones.ObtenerRegion(suc.IdRegion, conn);
            }

            #endregion
            // The same region IVA fraction is used for every receipt in the batch.
            var ivaPercentage = region.IVA;
            var now = DateTime.Today;

            // Payments are ordered by scheduled date. Payments on the same date are ordered by
            // type in descending enum order.
            var pagosValidosOrdenados = pagos.OrderBy(data => data.FechaProgramada)
                                             .ThenByDescending(data => data.Tipo);

            Pago pagoRestante = null;
            var pagosModificados = new Pagos();
            // importeRestante is the part of the lump amount not yet assigned. Each payment fully
            // covered reduces it by that payment's amount.
            decimal importeRestante = importe;
            foreach (var registro in pagosValidosOrdenados)
            {
                // The loop stops once the amount is used up, so payments beyond that point keep
                // their status and method.
                if (importeRestante <= 0) break;
                // Only monthly and PPD payments that are Pendiente or Autorizado take part. PUE,
                // applied or cancelled payments are skipped without using any of the amount.
                if ((registro.Tipo == TipoPago.PagoMensual || registro.Tipo == TipoPago.Pago_PPD) && (registro.Status == StatusPago.Pendiente || registro.Status == StatusPago.Autorizado))
                {
                    pagosModificados.Add(registro);
                    var importePago = registro.Importe;
                    // Example: with 700 over two pending 500 payments, the first is fully covered
                    // and leaves 200. The second is cut to 200, and a new 300 payment with the
                    // same date, type, status and original method is created. At most one split
                    // can happen, because the remainder ends at or below zero afterwards.
                    if (importePago > importeRestante)
                    {
                        pagoRestante = new Pago
                                       {
                                           Id = 0,// crear nuevo
                                           IdVenta = idVenta,
                                           FechaProgramada = registro.FechaProgramada,
                                           IdMetodoPago = registro.IdMetodoPago,
                                           Importe = importePago - importeRestante,
                                           Tipo = registro.Tipo,
                                           Status = registro.Status
                                       };
                        // The split payment keeps only the part paid now, and that reduced amount
                        // is what its receipt is built on.
                        registro.Importe = importeRestante;
                        importeRestante = 0;
                        registro.IdMetodoPago = IdMetodo;
                        // The collection-credit lookup runs only for the split payment. Its result
                        // decides whether the new remainder gets linked to that credit.
                        cobranza = DAPagos.ObtenerCreditoPorCobranza(registro.Id);
                        if (cobranza == null)
                        {
                            break;

                        }
                    }
                    // When the split payment has a collection credit, the loop reaches this line
                    // and the remainder drops below zero. The check at the top of the next pass
                    // then ends the loop, just as the break does.
                    importeRestante -= importePago;
                    registro.IdMetodoPago = IdMetodo;

                }

            }
            // The counter starts at zero, so the batch's receipts are dated now, now + 1 s, now +
            // 2 s, and so on, in payment order.
            var counter = 0;
            // Receipts are built before the transaction opens. Each one is stored on its payment
            // and saved in the loop further down.
            foreach (var pagoModificado in pagosModificados) GenerarComprobantePorPago(movimiento, suc, pagoModificado, ivaPercentage, ref counter, comprobantePadre);

            using (var tw = new TransactionWrapper(Globales.ConnectionString))
            {
                var conn = tw.Connection;
                var trx = tw.Transaction;

                // All payments are applied before any cheque or receipt is written. The first
                // failure throws with the payment id, method name and amount.
                foreach (var pagoModificado in pagosModificados)
                {
                    pagoModificado.ModificadoPor = idPrivilegioUsado;
                    var exito = DAPagos.Aplicar(idMovimiento, pagoModificado, conn, trx);

                    if (!exito)
                    {
                        var metodoPago = DAMetodosPago.Obtener(pagoModificado.IdMetodoPago, conn);
                        
                        throw new ZeionException(Resources.PagoNoAplicadoNoContinuar, pagoModificado.Id, metodoPago.Nombre, pagoModificado.Importe);
                    }
                }

                // A single Cheque object is reused. Its Id is reset to 0 before each save, so
                // every save writes a new record for the current payment.
                var cheque = new Cheque();

                foreach (var pagoModificado in pagosModificados)
                {
                    if (pagoModificado.IdMetodoPago == 1)
                        continue;
                    cheque.Id = 0;
                    cheque.IdBanco = 1;
                    cheque.IdBancoDestino = IdBanco;
                    cheque.IdPago = pagoModificado.Id;
                    cheque.ModificadoPor = idPrivilegioUsado;
                    if (!DACheques.GuardarUltrac(cheque, conn, trx)) throw new ZeionException(Resources.ChequeNoGuardadoNoAplicarPago);
                }



                // The remainder is inserted only after every touched payment has been applied. It
                // keeps the split payment's original method, not IdMetodo.
                if (pagoRestante != null)
                {
                    if (!DAPagos.InsertarPago(pagoRestante, idPrivilegioUsado, conn, trx))
                    {
                        var metodoPago = DAMetodosPago.Obtener(pagoRestante.IdMetodoPago, conn);
                        throw new ZeionException(Resources.PagoSobranteNoInsertado, metodoPago.Nombre, pagoRestante.Importe);
                    }
                     
                    if (cobranza != null)
                        DAPagos.AsignarPagoCobranzaACredito(pagoRestante.Id, cobranza.Id, false, idPrivilegioUsado, conn, trx);
                }
                // Receipts are saved in the same order as the payments. A payment without a
                // receipt is skipped.
                foreach(var pago in pagosModificados)
                {                   
                    var comprobante = pago.Comprobante;
                    if (comprobante == null) continue;

                    Concepto concepto = null;
                    var conceptos = comprobante.Conceptos;
                    // At most the first concept is saved, and only after its receipt has an Id to
                    // point to.
                    if (conceptos != null && conceptos.Count > 0) concepto = conceptos[0];

                    comprobante.ModificadoPor = idPrivilegioUsado;
                    if (!DAComprobantes.Guardar(comprobante, conn, trx))
                        throw new ZeionException(Resources.ComprobantePagoParcialNoGuardado);
                   
                    idCraPago = comprobante.Id;
                    if (concepto != null)
                    {
                        // Agregar relación del ingreso con el concepto
                        concepto.IdComprobante = idCraPago;
                        DAComprobantes.Guardar(concepto, conn, trx);
                        if (conceptos == null) conceptos = new Conceptos();
                        if (conceptos.Count < 1) conceptos.Add(concepto);
                        comprobante.Conceptos = conceptos;
                    }

                    // An Egreso receipt is linked to its payment and to the parent sale receipt's
                    // serie, folio and status, the same way as in the single-payment flow.
                    if (comprobante.Tipo == TipoComprobante.Egreso)
                    {
                        DAPagos.AsociarComprobanteParcialidad(pago.Id, idCraPago, comprobantePadre.Serie, comprobantePadre.Folio, comprobantePadre.Status, conn, trx);
                    }
                 }
                
                tw.Commit();
            }


            // This runs only after a successful commit and outside the transaction. If it throws,
            // the payments already committed stay applied.
            DAPagos.generarordennuevocredito(cesion.Solicitud);
            
            // The remainder is appended last, so callers see the applied payments first, in the
            // order they were processed.
            if (pagoRestante != null) pagosModificados.Add(pagoRestante);
            return pagosModificados;
           
        }

        /// <summary>
        /// Sends a text message to telefono that includes the amount, through the SMS service
        /// client. It returns true whenever SendSMS returns without throwing.
        /// </summary>
        public static bool mandarsms(string telefono, decimal importe)
        {
            var regresa = true;
            var LabMobileSMSclient = new LabsMobileWsdlPortTypeClient();
            String SMSmovil = "usuario@tiendas.example";
            String SMSclave = "SMS_PASSWORD_PLACEHOLDER";
            // The phone number and the amount are concatenated straight into the XML payload. The
            // amount sits inside a CDATA section and uses the default ToString format.
            String SMStexto = "<?xml version='1.0' encoding='UTF-8'?>" +
                                          "<sms>" +
                                          "<recipient>" +
                                          "<msisdn>" + telefono + "</msisdn>" +
                                          "</recipient>" +
                                          "<message><![CDATA[ Tiendas Ejemplo te informa que tienes un credito adicional aprobado con el importe de $" + importe.ToString() + " ]]></message></sms>";
            // The response string is not examined, so a rejected message still yields true.
            String respuesta = LabMobileSMSclient.SendSMS("user-agent", SMSmovil, SMSclave, SMStexto);
            return regresa;
        }


        #endregion
    }
}
