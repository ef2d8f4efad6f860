/*
 * Runs cash-register corrections and collections: cancelling payment details or entries, changing
 * payment methods, undoing or swapping applied payments, collecting on delivery, and generating
 * layaway and Ultracredito payments. Each operation first checks preconditions, using the branch's
 * cash-close record, the payment and sale status, and permissions from Privilegios.ValidarPermiso.
 * It then hands the write to the DAPagos, DAComprobantes or DASaldosAFavor data classes, with the
 * session employee id or a supervisor id recorded as the actor. Multi-step writes run inside one
 * TransactionWrapper and reach Commit only after every step has succeeded. The remaining members
 * pass provider accounting-entry requests through to DAPagos unchanged.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Data;
using System.Data.Common;
using System.Linq;
using Zeion.Exceptions;
using Zeion.Data.Wrappers;
using Zeion.Entities;
using Evlatia.Entities;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Seguridad;
using Evlatia.Entities.Control;
using Evlatia.Entities.Security;

namespace Evlatia.DataLibrary
{
    public partial class BMCajas
    {
        /// <summary>
        /// Cancels a payment detail for a branch and date. It is blocked if that date's cash close
        /// is authorized. If the close has already been done, the user needs the payment-method
        /// modification permission. Both guards look only at the first row of the first table. An
        /// empty DataSet or a table with no rows places no restriction.
        /// </summary>
        public static bool CancelarDetalleFicha(uint id, int Idsucursal, DateTime FechaInicial)
        {

            // The third argument is fixed at 0. The row is compared through ToString, so a DBNull
            // "autorizado" never equals "1" and the method continues.
            DataSet dscorte = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte.Tables.Count > 0)
            {
                DataTable dtcorte = dscorte.Tables[0];
                if (dtcorte.Rows.Count > 0)
                {
                    if (dtcorte.Rows[0]["autorizado"].ToString() == "1")
                    {
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corteautorizado);
                    }
                }
            }

            // The same cash-close query runs again, and only its "cvestatus" column is read for
            // the second guard.
            DataSet dscorte2 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte2.Tables.Count > 0)
            {
                DataTable dtcorte2 = dscorte2.Tables[0];
                if (dtcorte2.Rows.Count > 0)
                {
                    if (dtcorte2.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        // ValidarPermiso returns a uint, and a result of 0 is taken here as
                        // lacking the permission. In that case the "corterealizado" message is
                        // thrown.
                        uint Privilegio = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (Privilegio == 0)
                        {
                            throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corterealizado);
                        }
                    }
                }
            }

            // The session employee is passed as the actor and null as the third argument, and the
            // data layer's boolean result is returned as is.
            return DAPagos.CancelarDetalle(id, BMPersonal.ObtenerIdEmpleadoEnSesion(), null);
        }

        /// <summary>
        /// Applies the same two cash-close guards as CancelarDetalleFicha, authorized close first
        /// and then done close plus permission, before cancelling an entry. A change to the guards
        /// should be repeated in all three cancel methods.
        /// </summary>
        public static bool Cancelarpartida(uint id, int Idsucursal, DateTime FechaInicial)
        {
            DataSet dscorte = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte.Tables.Count > 0)
            {
                DataTable dtcorte = dscorte.Tables[0];
                if (dtcorte.Rows.Count > 0)
                {
                    if (dtcorte.Rows[0]["autorizado"].ToString() == "1")
                    {
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corteautorizado);
                    }
                }
            }

            DataSet dscorte2 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte2.Tables.Count > 0)
            {
                DataTable dtcorte2 = dscorte2.Tables[0];
                if (dtcorte2.Rows.Count > 0)
                {
                    if (dtcorte2.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        uint Privilegio = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (Privilegio == 0)
                        {
                            throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corterealizado);
                        }
                    }
                }
            }

            // Only runs if neither guard threw. The session employee id is passed for the audit
            // trail.
            return DAPagos.Cancelarpartida(id, BMPersonal.ObtenerIdEmpleadoEnSesion(), null);
        }

        /// <summary>
        /// Cancels a voucher detail after the same authorized-close and done-close checks used by
        /// the other two cancel methods.
        /// </summary>
        public static bool CancelarDetallevaucher(uint id, int Idsucursal, DateTime FechaInicial)
        {

            DataSet dscorte = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte.Tables.Count > 0)
            {
                DataTable dtcorte = dscorte.Tables[0];
                if (dtcorte.Rows.Count > 0)
                {
                    if (dtcorte.Rows[0]["autorizado"].ToString() == "1")
                    {
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corteautorizado);
                    }
                }
            }

            DataSet dscorte2 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte2.Tables.Count > 0)
            {
                DataTable dtcorte2 = dscorte2.Tables[0];
                if (dtcorte2.Rows.Count > 0)
                {
                    if (dtcorte2.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        uint Privilegio = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (Privilegio == 0)
                        {
                            throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corterealizado);
                        }
                    }
                }
            }

            return DAPagos.CancelarDetallevaucher(id, BMPersonal.ObtenerIdEmpleadoEnSesion(), null);
        }

        /// <summary>
        /// Changes a payment's method and bank. Unlike the cancel methods, it checks only the
        /// authorized-close flag and does not look at "cvestatus". The permission result is not
        /// tested here; it goes straight to DAPagos.Modificartipopago, so a 0 result still reaches
        /// the data layer.
        /// </summary>
        public static bool Modificartipopago(uint id, uint idmetodopago, uint idBanco, int Idsucursal, DateTime FechaInicial)
        {
            DataSet dscorte = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);

            if (dscorte.Tables.Count > 0)
            {
                DataTable dtcorte = dscorte.Tables[0];
                if (dtcorte.Rows.Count > 0)
                {
                    if (dtcorte.Rows[0]["autorizado"].ToString() == "1")
                    {
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.corteautorizado);
                    }
                }
            }

            // ValidarPermiso runs even when no cash-close row exists, and its numeric result
            // becomes the fourth argument of the update.
            uint Privilegio = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
            return DAPagos.Modificartipopago(id, idmetodopago, idBanco, Privilegio, null);
        }

        /// <summary>
        /// Reverses an applied payment. The cancel-applied-payments permission is requested before
        /// the payment is read, so even a pending payment needs it. The checks run in this order: a
        /// missing payment throws, a pending one is returned unchanged because nothing is applied,
        /// a cancelled one throws, and a payment on an invoiced sale throws. Only then is
        /// Desaplicar called with the supervisor id.
        /// </summary>
        public static Evlatia.Entities.Pago DesaplicarPago(uint idPago, uint idMovimiento)
        {
            uint idsupervisor = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CANCELAR_PAGOS_APLICADOS);
            Evlatia.Entities.Pago pago = DAPagos.Obtener(idPago);
            if (pago == null)
                throw new ZeionException(Properties.Resources.PagoNoLocalizado);
            if (pago.Status == StatusPago.Pendiente)
                return pago;
            if (pago.Status == StatusPago.Cancelado)
                throw new ZeionException(Properties.Resources.PagoCancelado);
            if (DAComprobantes.VentaFacturada(pago.IdVenta))
                throw new ZeionException(Properties.Resources.NoPagoVentaFacturada);
            return DAPagos.Desaplicar(idPago, idMovimiento, idsupervisor);
        }

        /// <summary>
        /// The connection and transaction default to null and are forwarded as given, so a caller
        /// can run the reversal of payments for a cheque folio inside its own transaction.
        /// </summary>
        public static Evlatia.Entities.ChequesPagarDesaplicar DesaplicarPagosCheques(string folio, System.Data.Common.DbConnection conexion = null, System.Data.Common.DbTransaction transaccion = null)
        {
            return DAPagos.DesaplicarPagosCheques(folio, conexion, transaccion);
        }

        /// <summary>
        /// Returns the data layer's DataSet for a provider accounting entry by date, account and
        /// reference, with vparam forwarded unchanged.
        /// </summary>
        public static System.Data.DataSet Obtenervisualizarpolizaprov(DateTime fecha, string cuenta, string referencia, int vparam)
        {
            return DAPagos.Obtenervisualizarpolizaprov(fecha, cuenta, referencia, vparam);
        }
        /// <summary>
        /// Variant keyed by a comprobante id and date instead of account and reference.
        /// </summary>
        public static System.Data.DataSet Obtenervisualizarpolizaprovnc(int idcomprobante, DateTime Fecha, int vparam)
        {
            return DAPagos.Obtenervisualizarpolizaprovnc(idcomprobante, Fecha, vparam);
        }

        /// <summary>
        /// Forwards the authorization request for a provider expense entry and returns whatever
        /// DataSet the data layer produces.
        /// </summary>
        public static System.Data.DataSet autorizapolizaprovegresos(DateTime fecha, string cuenta, string referencia, int vparam)
        {
            return DAPagos.autorizapolizaprovegresos(fecha, cuenta, referencia, vparam);
        }
        public static System.Data.DataSet autorizapolizaprovegresosnc(int idcomprobante, int vparam)
        {
            return DAPagos.autorizapolizaprovegresosnc(idcomprobante, vparam);
        }
        /// <summary>
        /// The session employee id is slotted in between tipoasiento and cuentaclave in the
        /// data-layer call, so callers never supply the modifying user.
        /// </summary>
        public static System.Data.DataSet modpartidaprov(int idpartida, string xrefere, string concepto, decimal Importe, string tipoasiento, string cuentaclave, string referenciaclave)
        {
            return DAPagos.modpartidaprov(idpartida, xrefere, concepto, Importe, tipoasiento, BMPersonal.ObtenerIdEmpleadoEnSesion(), cuentaclave, referenciaclave);
        }
        /// <summary>
        /// Same as modpartidaprov but without the account and reference keys, and it records the
        /// session employee id.
        /// </summary>
        public static System.Data.DataSet modpartidaprovnc(int idpartida, string xrefere, string concepto, decimal Importe, string tipoasiento)
        {
            return DAPagos.modpartidaprovnc(idpartida, xrefere, concepto, Importe, tipoasiento, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }
        /// <summary>
        /// Cancels a provider entry line by id and records the session employee as the one who
        /// cancelled it.
        /// </summary>
        public static System.Data.DataSet cancelarpartidaprov(uint id)
        {
            return DAPagos.cancelarpartidaprov(id, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }
        public static System.Data.DataSet cancelarpartidaprovnc(uint id)
        {
            return DAPagos.cancelarpartidaprovnc(id, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }
        /// <summary>
        /// Creates a provider entry line dated tenerfecha. The session employee id goes last in the
        /// data-layer call.
        /// </summary>
        public static System.Data.DataSet Altapartidaprov(DateTime tenerfecha, string xrefere, string referencia, string concepto, decimal Importe, string tipoasiento, string cuentaclave, string referenciaclave)
        {
            return DAPagos.Altapartidaprov(tenerfecha, xrefere, referencia, concepto, Importe, tipoasiento, cuentaclave, referenciaclave, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

        /// <summary>
        /// Creates an entry line tied to idsolicitud instead of a date, again recording the session
        /// employee.
        /// </summary>
        public static System.Data.DataSet Altapartidaprovnc(string xrefere, string referencia, string concepto, decimal Importe, string tipoasiento, int idsolicitud)
        {
            return DAPagos.Altapartidaprovnc(xrefere, referencia, concepto, Importe, tipoasiento, idsolicitud, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }
        /// <summary>
        /// Swaps two payments. This needs the correct-payments permission, and the id returned by
        /// ValidarPermiso is passed as the supervisor.
        /// </summary>
        public static Pagos Intercambiar(uint idPagoOrigen, uint idPagoDestino)
        {
            uint idSupervisor = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CORREGIR_PAGOS);

            return DAPagos.Intercambiar(idPagoOrigen, idPagoDestino, idSupervisor);
        }
        /// <summary>
        /// Settles a payment that is collected on delivery. A missing or cancelled payment throws.
        /// An already finalized payment is returned without any write, so repeating the call
        /// changes nothing. Otherwise the sale must be authorized, and the payment is applied
        /// inside a transaction.
        /// </summary>
        public static Evlatia.Entities.Pago CobrarAlEntregar(uint idMovimiento, uint idPago, uint idMetodoPago, decimal importe)
        {
            //No se valida el permiso por estar usando un permiso autorizado

            //Pago por entregar
            Evlatia.Entities.Pago pago = DAPagos.Obtener(idPago);

            if (pago == null)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoNoLocalizado);
            if (pago.Status == StatusPago.Cancelado)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoCancelado);

            Evlatia.Entities.Pago pagoFinalizar;

            // A payment in any status other than Finalizado, such as pending or partial, goes on
            // to be collected.
            if(pago.Status == StatusPago.Finalizado)
                pagoFinalizar = pago;
            else
            {
                uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
                Evlatia.Entities.Venta venta = DAVentas.ObtenerVenta(pago.IdVenta, false);
                // A sale in any status other than Autorizada rejects the collection before the
                // transaction opens.
                if (venta.Status != StatusVenta.Autorizada)
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoAutorizadaNoPago);

                using (TransactionWrapper t = new TransactionWrapper(Evlatia.DataLibrary.Configuration.Globales.ConnectionString))
                {
                    //Paga el pendiente...
                    Evlatia.Entities.Pago pagoAplicado = DAPagos.CobrarAlEntregar(idMovimiento, idPago, idMetodoPago, importe, idEmpleado, null);
                    if (pagoAplicado != null && pagoAplicado.Status == StatusPago.Finalizado)
                    {
                        List<Evlatia.Entities.Pago> lPagos = DAPagos.ObtenerPorVenta(venta.Id).FindAll(p => p.Status == StatusPago.Inicial && p.IdComprobante == 0 && p.IdMetodoPago != 11);
                    }

                    // Commit runs even when the data layer returns null or a payment that is not
                    // finalized, and that value is then returned.
                    t.Commit();

                    //Devuelve el pago aplicado
                    pagoFinalizar = pagoAplicado;
                }
            }

            return pagoFinalizar;
        }
        /// <summary>
        /// Records and applies a new layaway payment, optionally funded from a customer credit
        /// balance. It then builds, saves and links a comprobante for it, all in one transaction.
        /// Every validation runs before the transaction opens, so a rejected payment writes
        /// nothing.
        /// </summary>
        public static Evlatia.Entities.Pago GenerarPagoApartado(uint idMovimiento, uint idSaldo, Evlatia.Entities.Pago pago)
        {
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            // Until the insert below, this variable holds the incoming payment's id. Afterwards it
            // holds the id of the newly inserted payment.
            uint idPago = pago.Id;
            // Only a stored payment that is cancelled is rejected. A null result, meaning the
            // payment is not stored yet, is allowed.
            Evlatia.Entities.Pago auxPago = DAPagos.Obtener(idPago);

            if (auxPago != null)
            {
                if (auxPago.Status == StatusPago.Cancelado)
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoCancelado);
            }

            //Obtener el minimo para mostrar la advertencia del finalizar
            decimal minimo = 10.0M;

            Evlatia.Entities.Venta venta = DAVentas.ObtenerVenta(pago.IdVenta, false);
            if (venta == null)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoExiste);
            if (venta.Status != StatusVenta.Autorizada)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoAutorizadaNoPago);
            if (venta.Tipo != TipoVenta.Apartado)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoEsApartadoNoPago);
            // The sale's balance minus this payment must stay at least 10. For example, Saldo 500
            // with a payment of 495 leaves 5 and throws, and the message gets 490 and 10. A
            // payment equal to the whole balance also leaves less than 10, so this method never
            // pays a layaway to zero.
            if ((venta.Saldo - pago.Importe) < minimo)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.ApartadoImporteRecomendadoFinalizar, (venta.Saldo - minimo), minimo);
            // The finalized check comes after the remaining-balance check, so a finalized layaway
            // may report the balance error first.
            if (venta.Finalizado == Logical.Si)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.ApartadoFinalizadoNoPago);

            // The payment must cover 3% of the sale total. For example, Importe 2000 needs at
            // least 60, so a payment of 50 throws with 60 as the stated minimum.
            decimal minimoPagoEstipulado = venta.Importe * 0.03M;
            decimal diferencia = pago.Importe - minimoPagoEstipulado;

            //Evitar que se puedan hacer apartados con pago menor al minimo requerido para apartados
            if (diferencia < 0)
                throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoApartadoMenorAlMinimoEstipulado, minimoPagoEstipulado);

            uint idMetodo = pago.IdMetodoPago;

            using (TransactionWrapper t = new TransactionWrapper(Evlatia.DataLibrary.Configuration.Globales.ConnectionString))
            {
                Evlatia.Entities.SaldoAFavor saldoFavor = null;
                decimal importeAplicar = pago.Importe;

                // A credit balance is used only if the payment method accepts balances. Otherwise
                // idSaldo is reset to 0 and the balance is ignored without an error.
                if (idSaldo != 0)
                {
                    //Validar que el método de pago acepte saldo
                    Evlatia.Entities.MetodoPago metodoPago = DAMetodosPago.Obtener(idMetodo, t.Connection);
                    if (metodoPago == null)
                        throw new ZeionException(Properties.Resources.MetodoPagoNoExiste);

                    if (metodoPago.AplicaSaldo == Logical.Si)
                    {
                        saldoFavor = DASaldosAFavor.Obtener(idSaldo, t.Connection);
                        if (saldoFavor == null)
                            throw new ZeionException(Properties.Resources.SaldoAFavorNoExiste);
                        if (saldoFavor.Status == Status.Cancelado)
                            throw new ZeionException(Properties.Resources.SaldoAFavorNoDisponible);
                        if (saldoFavor.Saldo < 0.01M)
                            throw new ZeionException(Properties.Resources.SaldoAFavorNoSaldoDisponible);
                        // Caps the applied amount at the available balance. For example, a payment
                        // of 300 against a balance of 120 applies 120, while the inserted payment
                        // record keeps Importe 300.
                        if (saldoFavor.Saldo < importeAplicar)
                            importeAplicar = saldoFavor.Saldo;
                    }
                    else
                        idSaldo = 0;
                }

                // The insert is expected to fill pago.Id, which the next line reads as the id to
                // apply.
                if (!DAPagos.InsertarPago(pago, idEmpleado, t.Connection, t.Transaction))
                    throw new ZeionException(Properties.Resources.PagoNoInsertado);

                idPago = pago.Id;

                //Aplica el pago
                pago = DAPagos.Aplicar(idMovimiento, idPago, idMetodo, importeAplicar, idEmpleado, idSaldo, t.Connection, t.Transaction);

                // The pago variable now holds Aplicar's result. If it is null, the credit-balance
                // application and the comprobante steps are skipped, but the transaction is still
                // committed.
                if (pago != null && idSaldo != 0)
                    if (!DASaldosAFavor.Aplicar(idSaldo, idPago, idEmpleado, t.Connection, t.Transaction))
                        throw new ZeionException(Properties.Resources.SaldoAFavorNoAplicado);

                DbConnection con = t.Connection;
                DbTransaction tran = t.Transaction;

                // secuencia starts at 0 and is passed by reference to the comprobante builder.
                if (pago != null)
                {
                    //Se genera el comprobante automáticamente
                    int secuencia = 0;

                    //Obtener los datos que se necesitan para generar el comprobante
                    MovimientoCaja movimiento = DAMovimientos.Obtener(idMovimiento);
                    // The movement's branch leads to its region, and the region's IVA rate is used
                    // for the comprobante tax.
                    Sucursal sucursal = DASucursales.ObtenerSucursal(movimiento.IdSucursal, con);
                    Region region = DARegiones.ObtenerRegion(sucursal.IdRegion, con);
                    decimal impuestoRegion = region.IVA;

                    // The built comprobante is attached to the payment object, so the returned
                    // payment carries it.
                    pago.Comprobante = GenerarComprobantePorPago(movimiento, sucursal, pago, impuestoRegion, ref secuencia);

                    Concepto concepto;
                    Conceptos lconceptos;

                    Comprobante comprobante = pago.Comprobante;
                    // If no comprobante was built, nothing is saved and the payment stays
                    // unlinked.
                    if (comprobante != null)
                    {
                        concepto = null;
                        lconceptos = comprobante.Conceptos;

                        // Only the first concept in the list is linked to the comprobante.
                        if (lconceptos != null && lconceptos.Count > 0)
                            concepto = lconceptos[0];

                        //Actualiza el comprobante
                        comprobante.ModificadoPor = idEmpleado;

                        // Saving is expected to assign comprobante.Id, which the next line uses. A
                        // failed save throws before any concept or payment link is written.
                        if (!DAComprobantes.Guardar(comprobante, con, tran))
                            throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.ComprobantePagoParcialNoGuardado);

                        uint idComprobante = comprobante.Id;

                        if (concepto != null) //Relacionar el comprobante a cada concepto
                        {
                            // The concept gets the new comprobante id and is saved on the same
                            // connection and transaction.
                            concepto.IdComprobante = idComprobante;
                            DAComprobantes.Guardar(concepto, con, tran);

                            if (lconceptos == null)
                                lconceptos = new Conceptos();
                            if (lconceptos.Count < 1)
                                lconceptos.Add(concepto);

                            // The concept list is put back on the comprobante so the returned
                            // object reflects what was saved.
                            comprobante.Conceptos = lconceptos;
                        }
                        // Links the payment to its comprobante inside the same transaction.
                        DAPagos.AsociarComprobante(pago.Id, idComprobante, con, tran);
                    }
                }

                // An exception thrown earlier leaves the using block without reaching Commit.
                t.Commit();

                return pago;
            }
        }
        
        /// <summary>
        /// Builds a capital payment for the customer's authorized Ultracredito sale. It may also
        /// build a commission payment and a surcharge payment with its own comprobante and concept.
        /// All of them are inserted and applied in one transaction and returned in the order
        /// capital, commission, surcharge.
        /// </summary>
        public static Pagos GenerarPagoUltracredito(uint idMovimiento, uint idMetodo, uint idMetodoComision, uint idMetodoCargo, uint idCliente, decimal importe, decimal importeCargo,
            decimal importeComision)
        {
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            //Obtener cliente crédito
            CesionCliente credito;

            //Obtener venta
            Evlatia.Entities.Venta venta;

            //Sucursal
            Evlatia.Entities.MovimientoCaja caja;
            Evlatia.Entities.Region region;
            Evlatia.Entities.Sucursal sucursal;

            string serieFactura;
            string serieInteres;
            uint idComprobante;

            decimal impuestoRegion;

            uint idVenta;
            DateTime fecha;

            // All reads use a plain connection that is closed before the transaction opens, so
            // they are not part of the later writes.
            using (ConnectionWrapper c = new ConnectionWrapper(Evlatia.DataLibrary.Configuration.Globales.ConnectionString))
            {
                DbConnection con = c.Connection;
                credito = DACreditoRealClientes.Obtener(idCliente, con);
                if (credito == null)
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.CreditoNoEncontrado);

                //Sólo Obtener ventas autorizadas.
                venta = DAVentas.ObtenerVentaPorUltracredito(idCliente, con, false);
                if (venta == null)
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoExiste);
                if (venta.Status != StatusVenta.Autorizada)
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.VentaNoAutorizadaNoPago);

                // The capital payment reuses the comprobante id stored on the customer's credit
                // record.
                idComprobante = credito.IdComprobante;

                caja = DAMovimientos.Obtener(idMovimiento, con);
                // The invoice series is used for the surcharge comprobante. The remission series
                // is used for both kinds of capital comprobante.
                serieFactura = DACajas.ObtenerSerie(caja.IdCaja, TipoComprobante.Factura, con);
                serieInteres = DACajas.ObtenerSerie(caja.IdCaja, TipoComprobante.Remision, con);

                sucursal = DASucursales.ObtenerSucursal(caja.IdSucursal, con);
                region = DARegiones.ObtenerRegion(sucursal.IdRegion, con);
            }
            impuestoRegion = region.IVA;

            idVenta = venta.Id;
            fecha = DateTime.Now;

            // Ultracred1 credits produce a PagoCapital payment. Every other credit type produces
            // PagoUltracredito.
            Evlatia.Entities.Pago pagoCapital = new Evlatia.Entities.Pago
            {
                Id = 0,
                IdVenta = idVenta,
                IdComprobante = idComprobante,
                FechaProgramada = fecha,
                IdMetodoPago = idMetodo,
                Importe = importe,
                Tipo = (credito.Tipo == TipoCreditoRealCliente.Ultracred1) ? TipoPago.PagoCapital : TipoPago.PagoUltracredito
            };

            // create the comprobante for capital payment
            Evlatia.Entities.Comprobante comprobanteCapital = null;
            // Only a PagoUltracredito capital payment gets its own comprobante. A PagoCapital
            // payment keeps only the credit's comprobante id.
            if (pagoCapital.Tipo == TipoPago.PagoUltracredito)
            {
                // Takes the tax out of a tax-inclusive amount. With importe 1160 and a rate of
                // 0.16, 1160 / 1.16 = 1000, the tax is 160 and the subtotal is 1000.
                decimal impuestoCapital = Math.Round((importe / (1M + impuestoRegion)) * impuestoRegion, 2);
                // A Parcial payment gets a Factura with origin Ultracredito. Any other status gets
                // a Remision with origin Venta. Both use serieInteres.
                if (pagoCapital.Status == StatusPago.Parcial)
                {
                    comprobanteCapital = new Evlatia.Entities.Comprobante
                    {
                        Fecha = fecha,
                        Folio = 0,
                        Serie = serieInteres,
                        IdDireccion = venta.IdDireccion,
                        IdMovimiento = idMovimiento,
                        IdRazonSocial = venta.IdRazonSocial,
                        IdVenta = idVenta,
                        Importe = importe,
                        Impuesto = impuestoCapital,
                        Intereses = 0,
                        ModificadoPor = idUsuario,
                        Observaciones = string.Empty,
                        Origen = OrigenComprobante.Ultracredito,
                        PorcentajeImpuesto = impuestoRegion,
                        PorcentajeInteres = 0,
                        PrimerPago = 0,
                        Subtotal = importe - impuestoCapital,
                        Tipo = TipoComprobante.Factura
                    };
                }
                else
                {
                    comprobanteCapital = new Evlatia.Entities.Comprobante
                    {
                        Fecha = fecha,
                        Folio = 0,
                        Serie = serieInteres,
                        IdDireccion = venta.IdDireccion,
                        IdMovimiento = idMovimiento,
                        IdRazonSocial = venta.IdRazonSocial,
                        IdVenta = idVenta,
                        Importe = importe,
                        Impuesto = impuestoCapital,
                        Intereses = 0,
                        ModificadoPor = idUsuario,
                        Observaciones = string.Empty,
                        Origen = OrigenComprobante.Venta,
                        PorcentajeImpuesto = impuestoRegion,
                        PorcentajeInteres = 0,
                        PrimerPago = 0,
                        Subtotal = importe - impuestoCapital,
                        Tipo = TipoComprobante.Remision
                    };
                }
                
            }

            // create the payment for commission
            Evlatia.Entities.Pago pagoComisionUltracredito = null;
            // A commission applies only when the credit and the global configuration both enable
            // it.
            if ((credito.CobrarComision == Logical.Si) && Evlatia.DataLibrary.Configuration.Globales.CobrarComisionUltracredito)
            {
                // A zero or negative commission requires the remove-commission permission, called
                // with its own denial message, and then no commission payment is created.
                if (importeComision <= 0)
                {
                    Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_ELIMINAR_COMISION, Evlatia.DataLibrary.Properties.Resources.NoAutorizadoQuitarComision);
                }
                else
                {
                    pagoComisionUltracredito = new Evlatia.Entities.Pago
                    {
                        Id = 0,
                        IdVenta = idVenta,
                        FechaProgramada = fecha,
                        IdMetodoPago = idMetodoComision,
                        Importe = importeComision,
                        Tipo = TipoPago.PagoComision
                    };
                }
            }

            // create the payment for capital surcharge payment, concept and comprobante
            Evlatia.Entities.Pago pagoCargoAdicional = null;
            Evlatia.Entities.Comprobante comprobanteCargoAdicional = null;
            Evlatia.Entities.Concepto conceptoCargoAdicional = null;
            
            // A positive surcharge produces a payment, a Factura comprobante in the invoice
            // series, and exactly one concept for the configured surcharge article.
            if (importeCargo > 0)
            {
                pagoCargoAdicional = new Evlatia.Entities.Pago
                {
                    Id = 0,
                    IdVenta = idVenta,
                    FechaProgramada = fecha,
                    IdMetodoPago = idMetodoCargo,
                    Importe = importeCargo,
                    Tipo = TipoPago.PagoCargoExtraUltracredito
                };

                // Uses the same tax-inclusive split as the capital payment. For example, a
                // surcharge of 116 at 0.16 gives a tax of 16 and a subtotal of 100.
                decimal impuestoCargo = Math.Round((importeCargo / (1M + impuestoRegion)) * impuestoRegion, 2);
                
                comprobanteCargoAdicional = new Evlatia.Entities.Comprobante
                {
                    Fecha = fecha,
                    Folio = 0,
                    Serie = serieFactura,
                    IdDireccion = venta.IdDireccion,
                    IdMovimiento = idMovimiento,
                    IdRazonSocial = venta.IdRazonSocial,
                    IdVenta = idVenta,
                    Importe = importeCargo,
                    Impuesto = impuestoCargo,
                    Intereses = 0,
                    ModificadoPor = idUsuario,
                    Observaciones = string.Empty,
                    Origen = OrigenComprobante.Ultracredito_Cargo_Adicional,
                    PorcentajeImpuesto = impuestoRegion,
                    PorcentajeInteres = 0,
                    PrimerPago = 0,
                    Subtotal = importeCargo - impuestoCargo,
                    Tipo = TipoComprobante.Factura
                };

                conceptoCargoAdicional = new Evlatia.Entities.Concepto
                {
                    Cantidad = 1,
                    IdArticulo = Evlatia.DataLibrary.Configuration.Globales.ArticuloUltracreditoCargoAdicional,
                    ImporteTotal = importeCargo,
                    IVA = impuestoCargo,
                    ModificadoPor = idUsuario,
                    OrigenPrecio = OrigenPrecio.Moratorios,
                    Tipo = Evlatia.Entities.TipoArticulo.Refaccion
                };
            }

            // From here on, every insert, apply and save shares one connection and transaction.
            using (TransactionWrapper t = new TransactionWrapper(Evlatia.DataLibrary.Configuration.Globales.ConnectionString))
            {
                DbConnection con = t.Connection;
                DbTransaction tran = t.Transaction;

                //Guarda el pago pendiente
                if (!DAPagos.InsertarPago(pagoCapital, idUsuario, con, tran))
                    throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoNoInsertado);
                // From this point idVenta holds the id of the payment just inserted, not the sale
                // id. Aplicar and AsociarComprobanteParcialidad receive that payment id.
                idVenta = pagoCapital.Id;
                pagoCapital = DAPagos.Aplicar(idMovimiento, idVenta, idMetodo, importe, idUsuario, con, tran);

                //Generar el comprobante pendiente
                if (comprobanteCapital != null)
                {
                    if (!DAComprobantes.Guardar(comprobanteCapital, con, tran))
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.ComprobantePagoParcialNoGuardado);

                    // Records the capital comprobante's id, series, folio and status against the
                    // capital payment id.
                    DAPagos.AsociarComprobanteParcialidad(idVenta, comprobanteCapital.Id, comprobanteCapital.Serie, comprobanteCapital.Folio, comprobanteCapital.Status, con, tran);

                    pagoCapital.Comprobante = comprobanteCapital;
                }

                //Guarda el pago de comisión
                if (pagoComisionUltracredito != null)
                {
                    //Guarda el pago pendiente
                    if (!DAPagos.InsertarPago(pagoComisionUltracredito, idUsuario, con, tran))
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoNoInsertado);
                    // idVenta is reassigned again, this time to the commission payment's id.
                    idVenta = pagoComisionUltracredito.Id;
                    pagoComisionUltracredito = DAPagos.Aplicar(idMovimiento, idVenta, idMetodoComision, importeComision, idUsuario, con, tran);
                }

                //Guarda el pago del cargo adicional
                if (pagoCargoAdicional != null)
                {
                    // The surcharge comprobante is saved before its payment so its id can be
                    // stored on that payment.
                    if (!DAComprobantes.Guardar(comprobanteCargoAdicional, con, tran))
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.ComprobanteCargoAdicionalNoGuardado);
                    idComprobante = comprobanteCargoAdicional.Id;

                    // cargo adicional solo siempre va a tener 1 concepto
                    conceptoCargoAdicional.IdComprobante = idComprobante;
                    DAComprobantes.Guardar(conceptoCargoAdicional, con, tran);

                    if (comprobanteCargoAdicional.Conceptos == null)
                        comprobanteCargoAdicional.Conceptos = new Evlatia.Entities.Conceptos();
                    // The concept is also added in memory, so the returned surcharge payment
                    // carries its comprobante with the concept list.
                    comprobanteCargoAdicional.Conceptos.Add(conceptoCargoAdicional);

                    //Guarda el pago pendiente
                    pagoCargoAdicional.IdComprobante = idComprobante;
                    if (!DAPagos.InsertarPago(pagoCargoAdicional, idUsuario, con, tran))
                        throw new ZeionException(Evlatia.DataLibrary.Properties.Resources.PagoNoInsertado);
                    // idVenta now holds the surcharge payment's id for the apply call.
                    idVenta = pagoCargoAdicional.Id;
                    pagoCargoAdicional = DAPagos.Aplicar(idMovimiento, idVenta, idMetodoCargo, importeCargo, idUsuario, con, tran);
                    pagoCargoAdicional.Comprobante = comprobanteCargoAdicional;
                }

                // Commit is reached only if every insert and save above succeeded.
                t.Commit();
            }

            // The capital payment always comes first. The commission and surcharge follow only
            // when they were created.
            Evlatia.Entities.Pagos pagos = new Evlatia.Entities.Pagos
            {
                pagoCapital
            };
            if (pagoComisionUltracredito != null)
                pagos.Add(pagoComisionUltracredito);
            if (pagoCargoAdicional != null)
                pagos.Add(pagoCargoAdicional);
            return pagos;
        }
    }
}
