/*
 * Reconciles received credit-payment records against invoices, their sales and those sales'
 * finalized collection payments, then saves new or changed credit payments, customer credit
 * accounts and payment-to-credit links. ValidarPagosCreditos reads first on a plain connection,
 * caching lookups by credit reference, "series|folio" and sale id. It opens a TransactionWrapper
 * only when some record needs writing, and commits once after all writes.
 * AsignarPagoCobranzaACredito and EliminarPagoCobranzaDeCredito check the stored credit payment's
 * status on a read connection before they write. The validation, assignment, removal and
 * cancellation methods start with a Privilegios check, and the user id it returns is stamped as
 * ModificadoPor; the comprobante lookups at the end forward to DAComprobantes with a null
 * connection.
 */
using System;
using System.Collections.Generic;

using Zeion.Data.Wrappers;
using Zeion.Exceptions;

using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;

namespace Evlatia.DataLibrary
{
    public partial class BMCajas
    {
        /// <summary>
        /// Links each received record to its invoice (by series and folio), to that invoice's sale
        /// and to the sale's finalized payments. It fills IdVenta, IdComprobante, Status, Id, Pagos
        /// and Anterior on the records in place, then saves the records that are new or changed. It
        /// returns the same records together with the invoices, sales and payments loaded along the
        /// way, so the caller gets both the enriched records and their context.
        /// </summary>
        public static InfoPagoCredito ValidarPagosCreditos(PagosCreditos registros)
        {
            // The returned user id is written as ModificadoPor on every account and credit payment
            // saved further down.
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_CONSULTA_PAGOS_CREDITOS);

            // Per-call caches: many records share a credit or an invoice, so each one is read from
            // the database only once per call. A null lookup result is cached too, so a missing
            // credit or invoice is not queried again.
            Dictionary<string, CesionCliente> creditosCache = new Dictionary<string, CesionCliente>();
            Dictionary<string, Comprobante> comprobantesCache = new Dictionary<string, Comprobante>();
            Comprobantes comprobantes = new Entities.Comprobantes();
            Dictionary<uint, Venta> ventasCache = new Dictionary<uint, Venta>();
            // Holds only sales that have at least one finalized payment; whether a sale is in here
            // decides, further down, whether a record is matched against sale payments.
            Dictionary<uint, Pagos> pagosCache = new Dictionary<uint, Pagos>();
            Ventas ventas = new Ventas();
            Pagos pagos = new Pagos();
            string claveComprobante, serieSolicitud, referenciaCreditoAux;
            uint folioSolicitud, idventa, idComprobanteAux, idPagoCredito;
            decimal importeAux;
            DateTime fechaVencimientoAux;
            Comprobante comprobante;
            Venta venta;
            Pagos pagosAux;
            PagoCredito credito;
            CesionCliente solicitudCredito;
            // pagosCreditos collects the records to insert or update. pagosCreditosParcialidad
            // collects already stored records that also matched a new sale payment; for those,
            // only the payment links are written.
            PagosCreditos pagosCreditos = new PagosCreditos();
            PagosCreditos pagosCreditosParcialidad = new PagosCreditos();
            // Secuencia records keyed by Referencia; Dictionary.Add throws ArgumentException if
            // two Secuencia records share a Referencia.
            Dictionary<string, PagoCredito> secuenciasPagos = new Dictionary<string, PagoCredito>();
            // Processing order: all Secuencia records first, then the rest in their received
            // order.
            PagosCreditos pagosCreditosAux = new PagosCreditos();

            // Buscar los documentos secuencia para ordenar la recepcion
            foreach(PagoCredito credDoc in registros)
            {
                if(credDoc.TipoCredito == TipoPagoCredito.Secuencia)
                {
                    pagosCreditosAux.Add(credDoc);
                    secuenciasPagos.Add(credDoc.Referencia, credDoc);
                }
            }

            // Adicionar los demas pagos recibidos
            foreach (PagoCredito credDoc in registros)
            {
                // Besides skipping the Secuencia records already added, this also drops any other
                // record whose Referencia equals a Secuencia record's. Such a record stays in the
                // returned list but is never processed.
                if (!secuenciasPagos.ContainsKey(credDoc.Referencia))
                    pagosCreditosAux.Add(credDoc);
            }

            // Read-only phase; nothing is written until the transaction opened further down.
            using (ConnectionWrapper connectionWrapper = new ConnectionWrapper(Globales.ConnectionString))
            {
                var connection = connectionWrapper.Connection;

                foreach (PagoCredito registro in pagosCreditosAux)
                {
                    // The credit account is looked up by the credit reference; it is used below to
                    // decide whether a brand-new record may be saved.
                    referenciaCreditoAux = registro.ReferenciaCredito;
                    if (creditosCache.ContainsKey(referenciaCreditoAux))
                        solicitudCredito = creditosCache[referenciaCreditoAux];
                    else
                    {
                        solicitudCredito = DACreditoRealClientes.Obtener(referenciaCreditoAux, connection);
                        creditosCache.Add(referenciaCreditoAux, solicitudCredito);
                    }

                    serieSolicitud = registro.Serie;
                    folioSolicitud = registro.Folio;
                    // The cache key joins series and folio with a separator, so series "A" with
                    // folio 12 and series "A1" with folio 2 stay two invoices.
                    claveComprobante = serieSolicitud + "|" + folioSolicitud.ToString();

                    if (comprobantesCache.ContainsKey(claveComprobante))
                        comprobante = comprobantesCache[claveComprobante];
                    else
                    {
                        comprobante = DAComprobantes.ObtenerPorFolio(TipoComprobante.Factura, serieSolicitud, folioSolicitud, connection);
                        comprobantesCache.Add(claveComprobante, comprobante);
                        comprobantes.Add(comprobante);
                    }

                    // Reset for every record, so a record without an invoice carries IdVenta 0
                    // into the checks below.
                    idventa = 0;
                    if (comprobante != null)
                    {
                        idventa = comprobante.IdVenta;
                        // A sale is loaded once. If its header is null, nothing is cached, and the
                        // next record with the same sale queries it again.
                        if (!ventasCache.ContainsKey(idventa))
                        {
                            venta = DAVentas.ObtenerHeaderVenta(idventa, connection);
                            if (venta != null)
                            {
                                ventasCache.Add(idventa, venta);
                                ventas.Add(venta);

                                // Obtener los detalles de los pagos generados por la venta
                                pagosAux = DAPagos.ObtenerPorVenta(idventa, StatusPago.Finalizado, connection);
                                // Sales with no finalized payments stay out of pagosCache, so
                                // their records get no payment attached.
                                if (pagosAux.Count > 0)
                                {
                                    pagos.AddRange(pagosAux);
                                    pagosCache.Add(idventa, pagosAux);
                                }
                            }
                        }

                        // Verificar que el pago recibido sea de un comprobante de la venta
                        if (pagosCache.ContainsKey(idventa))
                        {
                            // Secuencia records never get sale payments attached here.
                            if (registro.TipoCredito != TipoPagoCredito.Secuencia)
                            {
                                fechaVencimientoAux = registro.FechaVencimiento.Date;
                                importeAux = registro.Parcialidad;
                                // Takes the first Contado payment whose scheduled day and amount
                                // equal the record's due day and Parcialidad. For example, a
                                // record for 500.00 matches a cash payment of 500.00 scheduled on
                                // the same day at any hour, but not one of 500.01. A matched
                                // payment is not marked as used, so two records with the same day
                                // and amount attach the same payment.
                                foreach (Pago pagoVenta in pagosCache[idventa])
                                {
                                    if (pagoVenta.Tipo != TipoPago.Contado)
                                    {
                                        continue;
                                    }

                                    if(pagoVenta.FechaProgramada.Date == fechaVencimientoAux &&
                                        pagoVenta.Importe == importeAux)
                                    {
                                        if (registro.Pagos == null)
                                            registro.Pagos = new Pagos();
                                        registro.Pagos.Add(pagoVenta);
                                        break;
                                    }
                                }
                            }
                        }
                        registro.IdVenta = idventa;

                        // A cancelled invoice marks the record cancelled. Only a cancelled or
                        // accepted invoice sets IdComprobante; for any other invoice status the
                        // record keeps the IdComprobante it arrived with.
                        if (comprobante.Status == StatusComprobante.Cancelado)
                            registro.Status = StatusPagoCredito.Cancelado;

                        if (comprobante.Status == StatusComprobante.Cancelado || comprobante.Status == StatusComprobante.Aceptado)
                        {
                            registro.IdComprobante = comprobante.Id;
                        }
                    }

                    // Verificar que no exista ya ese pago agregado
                    credito = DAPagos.ObtenerCredito(registro.ReferenciaCredito, registro.Referencia, connection);
                    // An existing credit payment was found by the pair of credit reference and
                    // payment reference.
                    if (credito != null)
                    {
                        registro.Id = credito.Id;
                        // If no sale payment matched, the record takes the payments already linked
                        // to the stored credit payment. If one did match, the linked payments are
                        // appended and the record is queued so the new match gets linked.
                        if(registro.Pagos == null)
                            registro.Pagos = DAPagos.ObtenerPorPagoUltracredito(credito.Id, connection);
                        else
                        {
                            registro.Pagos.AddRange(DAPagos.ObtenerPorPagoUltracredito(credito.Id, connection));
                            pagosCreditosParcialidad.Add(registro);
                        }

                        // A stored payment that is already Enviado is never queued for saving
                        // again.
                        if (credito.Status != StatusPagoCredito.Enviado)
                        {
                            // The invoice differs from the stored one (series compared ignoring
                            // case, or a different folio). If any payment in Pagos is
                            // CanceladoSolicitud, the record goes back to the stored invoice and
                            // sale. Otherwise it is queued with IdCreditoCliente 0, so its account
                            // is resolved again by reference when it is saved.
                            if (comprobante != null && (string.Compare(registro.Serie, credito.Serie, true) != 0 || registro.Folio != credito.Folio))
                            {
                                // Verificar si alguno de los pagos asignados esta cancelado, para asignar el comprobante nuevo y las ventas
                                bool asignarComprobante = false;
                                foreach (Pago pago in registro.Pagos)
                                {
                                    if (pago.Status == StatusPago.CanceladoSolicitud)
                                    {
                                        asignarComprobante = true;
                                        break;
                                    }
                                }

                                // Actualizar el comprobante y la venta
                                if (asignarComprobante)
                                {
                                    registro.Serie = credito.Serie;
                                    registro.Folio = credito.Folio;
                                    registro.IdVenta = credito.IdVenta;
                                    registro.IdComprobante = credito.IdComprobante;
                                }
                                else
                                {
                                    pagosCreditos.Add(registro);
                                    registro.IdCreditoCliente = 0;
                                }
                            }
                            else if (registro.Parcialidad != credito.Parcialidad)
                            {
                                // Same invoice but a different amount: the record is queued to
                                // update the stored payment, and its account is resolved again.
                                pagosCreditos.Add(registro);
                                registro.IdCreditoCliente = 0;
                            }
                        }
                    }
                    else
                    {
                        // A new record is saved only when no account exists for its credit
                        // reference, or when the account already points to this sale. For example,
                        // with the account on sale 7 and the record's invoice on sale 9, the
                        // record is skipped and keeps Id 0.
                        if (solicitudCredito == null || solicitudCredito.IdVenta == idventa)
                            pagosCreditos.Add(registro);
                    }

                    // Keeps the stored version, or null, for the caller; the partial-payment loop
                    // below also uses it for its Enviado check.
                    registro.Anterior = credito;
                }
            }

            // A transaction is opened only when there is something to write.
            if (pagosCreditos.Count > 0 || pagosCreditosParcialidad.Count > 0)
            {
                // Separate from creditosCache because it holds accounts created or re-pointed
                // earlier in this loop. A second record with the same new reference reuses the
                // saved account instead of creating another one.
                Dictionary<string, CesionCliente> solicitudesCache = new Dictionary<string, CesionCliente>();
                uint idCreditoCliente;
                string reference;
                bool modificarVenta;
                
                using(TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString))
                {
                    var connection = transaction.Connection;
                    var dbTransaction = transaction.Transaction;

                    foreach (PagoCredito pagoCredito in pagosCreditos)
                    {
                        idventa = pagoCredito.IdVenta;
                        idComprobanteAux = pagoCredito.IdComprobante;
                        idCreditoCliente = pagoCredito.IdCreditoCliente;
                        // The account is resolved only for records that don't already carry one;
                        // records re-queued above had it set to 0.
                        if (idCreditoCliente < 1)
                        {
                            reference = pagoCredito.ReferenciaCredito;
                            if (solicitudesCache.ContainsKey(reference))
                                idCreditoCliente = solicitudesCache[reference].Id;
                            else
                            {
                                modificarVenta = false;
                                solicitudCredito = DACreditoRealClientes.Obtener(reference, connection);
                                // A missing account is created as Parcial, with the commission and
                                // surcharge flags taken from Globales. It is named after the
                                // credit reference until a sale name is found below.
                                if (solicitudCredito == null)
                                {
                                    solicitudCredito = new CesionCliente()
                                    {
                                        Id = 0,
                                        CobrarComision = Globales.GenerarCobrarComisionUltracredito ? Logical.Si : Logical.No,
                                        CobrarRecargo = Globales.GenerarCobrarRecargoUltracredito ? Logical.Si : Logical.No,
                                        IdComprobante = pagoCredito.IdComprobante,
                                        IdVenta = idventa,
                                        Nombre = pagoCredito.ReferenciaCredito,
                                        Solicitud = pagoCredito.ReferenciaCredito,
                                        Status = Entities.Status.Activo,
                                        Tipo = TipoCreditoRealCliente.Parcial,
                                        ModificadoPor = idUsuario
                                    };
                                    modificarVenta = true;
                                }
                                else if (idventa > 0 && (idventa != solicitudCredito.IdVenta || idComprobanteAux != solicitudCredito.IdComprobante))
                                {
                                    solicitudCredito.IdVenta = idventa;
                                    solicitudCredito.IdComprobante = idComprobanteAux;
                                    solicitudCredito.ModificadoPor = idUsuario;
                                    modificarVenta = true;
                                }

                                if (modificarVenta)
                                {
                                    // The customer name comes from the sales loaded in the read
                                    // phase; a record with sale 0 keeps the reference as the name.
                                    if (idventa != 0)
                                    {
                                        foreach(Venta ventaAux in ventas)
                                        {
                                            if (ventaAux.Id == idventa)
                                            {
                                                solicitudCredito.Nombre = ventaAux.NombreCliente;
                                                break;
                                            }
                                        }
                                    }

                                    DACreditoRealClientes.Guardar(solicitudCredito, connection, dbTransaction);
                                }
                                // Cached whether or not it was saved, so later records with the
                                // same reference skip the lookup and the save.
                                idCreditoCliente = solicitudCredito.Id;
                                solicitudesCache[reference] = solicitudCredito;
                            }
                            pagoCredito.IdCreditoCliente = idCreditoCliente;
                        }

                        // Guardar el pago del ultracredito
                        pagoCredito.ModificadoPor = idUsuario;
                        // Saved before the links below, which read pagoCredito.Id as
                        // GuardarCredito leaves it.
                        DAPagos.GuardarCredito(pagoCredito, connection, dbTransaction);

                        // Asignar los pagos relacionados con el pago en el ultracredito
                        pagosAux = pagoCredito.Pagos;
                        // Secuencia records are saved without payment links. Only Contado payments
                        // are linked, always with ajustarSaldo false.
                        if (pagosAux != null && pagoCredito.TipoCredito != TipoPagoCredito.Secuencia)
                        {
                            idPagoCredito = pagoCredito.Id;
                            foreach (Pago pago in pagosAux)
                            {
                                if (pago.Tipo == TipoPago.Contado)
                                    DAPagos.AsignarPagoCobranzaACredito(pago.Id, idPagoCredito, false, idUsuario, connection, dbTransaction);
                            }
                        }

                        // Actualizar los valores de la venta del pago
                        pagoCredito.IdVenta = idventa;
                        // Writes back the sale and invoice ids taken at the start of this
                        // iteration.
                        pagoCredito.IdComprobante = idComprobanteAux;
                    }

                    // These records all come from the branch where a stored payment exists, so
                    // Anterior is never null here. Every Contado payment in Pagos is linked, both
                    // the new match and the ones already linked, unless the stored payment is
                    // Enviado.
                    foreach (PagoCredito pagoCredito in pagosCreditosParcialidad)
                    {
                        // Asignar los pagos relacionados con el pago en el ultracredito
                        pagosAux = pagoCredito.Pagos;
                        if (pagosAux != null && pagoCredito.Anterior.Status != StatusPagoCredito.Enviado)
                        {
                            idPagoCredito = pagoCredito.Id;
                            foreach (Pago pago in pagosAux)
                            {
                                if (pago.Tipo == TipoPago.Contado)
                                    DAPagos.AsignarPagoCobranzaACredito(pago.Id, idPagoCredito, false, idUsuario, connection, dbTransaction);
                            }
                        }
                    }
                    
                    // A single commit covers the account, credit-payment and link writes of both
                    // loops.
                    transaction.Commit();
                }
            }

            // Comprobantes can contain null entries for invoices that were not found.
            return new InfoPagoCredito()
            {
                Creditos = registros,
                Comprobantes = comprobantes,
                Documentos = ventas,
                Pagos = pagos
            };
        }


        /// <summary>
        /// Checks each record in order against its invoice, credit account and stored credit
        /// payment, and fills IdCreditoCliente and Id. The first failing record throws a
        /// ZeionException before the transaction is opened.
        /// </summary>
        public static bool AplicacionPagosCreditos(PagosCreditos registros)
        {
            using(ConnectionWrapper connectionWrapper = new ConnectionWrapper(Globales.ConnectionString))
            {
                var connection = connectionWrapper.Connection;

                // Verificar que los pagos se puedan aplicar
                Comprobante comprobante;
                Venta venta;
                PagoCredito pago;
                CesionCliente solicitudCredito;
                Dictionary<string, CesionCliente> solicitudesCache = new Dictionary<string, CesionCliente>();
                string reference;
                foreach (PagoCredito registro in registros)
                {
                    // The invoice must exist, must not be cancelled and must be accepted, in that
                    // order, so the message names the first condition that fails.
                    comprobante = DAComprobantes.Obtener(registro.IdComprobante, connection);
                    if (comprobante == null)
                        throw new ZeionException(Properties.Resources.ComprobanteParcialidadCreditoNoLocalizado, registro.ReferenciaCredito);

                    if (comprobante.Status == StatusComprobante.Cancelado)
                        throw new ZeionException(Properties.Resources.ComprobanteCanceladoNoUtilizar, comprobante.Serie, comprobante.Folio);

                    if (comprobante.Status != StatusComprobante.Aceptado)
                        throw new ZeionException(Properties.Resources.ComprobanteNoEmitidoNoUtilizar, comprobante.Serie, comprobante.Folio);
                    
                    venta = DAVentas.ObtenerVenta(comprobante.IdVenta, false, connection);
                    
                    reference = registro.ReferenciaCredito;
                    // The credit reference is checked after the invoice checks, so its error
                    // message can name the invoice's series and folio.
                    if (string.IsNullOrWhiteSpace(reference))
                        throw new ZeionException(Properties.Resources.FaltaReferenciaCreditoParaComprobante, comprobante.Serie, comprobante.Folio);

                    if (solicitudesCache.ContainsKey(reference))
                        solicitudCredito = solicitudesCache[reference];
                    else
                    {
                        solicitudCredito = DACreditoRealClientes.Obtener(reference, connection);
                        solicitudesCache.Add(reference, solicitudCredito);
                    }
                    // If no account is found, the record's IdCreditoCliente is left as it arrived.
                    if (solicitudCredito != null)
                        registro.IdCreditoCliente = solicitudCredito.Id;

                    pago = DAPagos.ObtenerCredito(reference, registro.Referencia, connection);
                    // A stored payment that is cancelled is rejected; otherwise the record takes
                    // its Id.
                    if(pago != null)
                    {
                        if(pago.Status == StatusPagoCredito.Cancelado)
                            throw new ZeionException(Properties.Resources.PagoCreditoCanceladoNoCargar, reference, registro.Referencia);
                        
                        registro.Id = pago.Id;
                    }
                }
            }

            // Aplicar los pagos
            using (TransactionWrapper transactionWrapper = new TransactionWrapper(Globales.ConnectionString))
            {
                foreach(PagoCredito registro in registros)
                {

                }
                transactionWrapper.Commit();
            }
            return false;
        }
        

        /// <summary>
        /// Links one collection payment to the credit payment named by pagoCredito's references,
        /// creating the account and the credit payment when they are missing. The read phase
        /// validates everything; the writes then run in one transaction. Afterwards
        /// pagoCredito.Pagos holds only the reloaded payment.
        /// </summary>
        public static bool AsignarPagoCobranzaACredito(uint idPago, PagoCredito pagoCredito, bool ajustarSaldo)
        {
            // Comprobante de permisos
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_CARGO_PAGOS_CREDITOS);

            Evlatia.Entities.Pago pago;
            Pagos pagos = null;
            Venta venta = null;
            Comprobante comprobante = null;
            CesionCliente solicitudCredito = null;
            uint idventa = 0, idPagoCredito = 0;
            decimal importe;

            // Verificar que los datos sean correctos
            using (ConnectionWrapper connectionWrapper = new ConnectionWrapper(Globales.ConnectionString))
            {
                var connection = connectionWrapper.Connection;
                // The collection payment must exist before anything else is checked.
                pago = DAPagos.Obtener(idPago, connection);
                if (pago == null)
                    throw new ZeionException(Properties.Resources.PagoNoLocalizado);

                PagoCredito pagoUltracredito = DAPagos.ObtenerCredito(pagoCredito.ReferenciaCredito, pagoCredito.Referencia, connection);
                // With a stored credit payment: reject it if cancelled or sent, then take its Id
                // and Parcialidad and load its linked payments. Without one: take the sale from
                // the collection payment and look for an invoice.
                if (pagoUltracredito != null)
                {
                    if (pagoUltracredito.Status == StatusPagoCredito.Cancelado)
                        throw new ZeionException(Properties.Resources.PagoCreditoCanceladoNoCargar, pagoUltracredito.Referencia, pagoUltracredito.ReferenciaCredito);

                    if (pagoUltracredito.Status == StatusPagoCredito.Enviado)
                        throw new ZeionException(Properties.Resources.PagoCreditoEnviadoNoModificar, pagoUltracredito.Referencia, pagoUltracredito.ReferenciaCredito);

                    idPagoCredito = pagoUltracredito.Id;
                    pagoCredito.Id = idPagoCredito;
                    pagoCredito.Parcialidad = pagoUltracredito.Parcialidad;
                    pagos = DAPagos.ObtenerPorPagoUltracredito(idPagoCredito, connection);
                }
                else
                {
                    idventa = pago.IdVenta;
                    venta = DAVentas.ObtenerVenta(idventa, false, connection);

                    Comprobantes comprobantes = DAComprobantes.ObtenerPorVenta(idventa, TipoComprobante.Factura, connection);
                    foreach(Comprobante actual in comprobantes)
                    {
                        // The first Factura that isn't cancelled and has system origin wins; if
                        // there is none, a new account gets IdComprobante 0.
                        if(actual.Status != StatusComprobante.Cancelado && actual.Origen == OrigenComprobante.Sistema)
                        {
                            comprobante = actual;
                            break;
                        }
                    }
                }

                // Verificar si existe la cuenta de las ventas
                solicitudCredito = DACreditoRealClientes.Obtener(pagoCredito.ReferenciaCredito, connection);

                // A collection payment may be linked to only one credit payment; this is checked
                // last, after all the other lookups.
                pagoUltracredito = DAPagos.ObtenerCreditoPorCobranza(idPago, connection);
                if (pagoUltracredito != null)
                    throw new ZeionException(Properties.Resources.PagoCobranzaAsignadoCreditoNoAplicar, idPago, pagoUltracredito.Referencia, pagoUltracredito.ReferenciaCredito);
            }

            // Sums this payment and the linked Contado payments that aren't cancelled. For
            // example, a new 300 plus linked 200 and 150, with a cancelled 100 ignored, gives 650.
            // Against a Parcialidad of 600, the excess is 50, which is compared with the limit.
            importe = pago.Importe;
            if(pagos != null)
            {
                foreach(Pago pagoAplicado in pagos)
                {
                    if (pagoAplicado.Tipo == TipoPago.Contado &&
                        pagoAplicado.Status != StatusPago.Cancelado)
                        importe += pagoAplicado.Importe;
                }   
            }
            // The adjust-amount permission check runs only when ajustarSaldo is set and the excess
            // is above the global limit; the returned id isn't used.
            if(importe - pagoCredito.Parcialidad > Globales.PagosUltracreditoLimiteAjusteImporte && ajustarSaldo)
            {
                uint idUsuarioCaja = Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_AJUSTAR_IMPORTE_PAGOS);
            }


            // Asignar el pago en la base de datos
            using(TransactionWrapper transactionWrapper = new TransactionWrapper(Globales.ConnectionString))
            {
                var connection = transactionWrapper.Connection;
                var dbTransaction = transactionWrapper.Transaction;
                // An account is created only when the lookup in the read phase found none for the
                // credit reference.
                if(solicitudCredito == null)
                {
                    solicitudCredito = new CesionCliente()
                    {
                        Id = 0,
                        CobrarComision = Globales.GenerarCobrarComisionUltracredito ? Logical.Si : Logical.No,
                        CobrarRecargo = Globales.GenerarCobrarRecargoUltracredito ? Logical.Si : Logical.No,
                        IdComprobante = comprobante != null ? comprobante.Id : 0,
                        IdVenta = idventa,
                        Nombre = venta.NombreCliente,
                        Solicitud = pagoCredito.ReferenciaCredito,
                        Status = Entities.Status.Activo,
                        Tipo = TipoCreditoRealCliente.Parcial,
                        ModificadoPor = idUsuario
                    };
                        
                    DACreditoRealClientes.Guardar(solicitudCredito, connection, dbTransaction);
                }

                // The credit payment is saved only when it is new; an existing one keeps its
                // stored data.
                if(pagoCredito.Id < 1)
                {
                    pagoCredito.IdCreditoCliente = solicitudCredito.Id;
                    pagoCredito.ModificadoPor = idUsuario;
                    DAPagos.GuardarCredito(pagoCredito, connection, dbTransaction);
                }
                // The payment and the credit payment are reloaded on the transaction's connection
                // after the link, so they reflect the write just made.
                DAPagos.AsignarPagoCobranzaACredito(idPago, pagoCredito.Id, ajustarSaldo, idUsuario, connection, dbTransaction);
                pago = DAPagos.Obtener(idPago, connection);
                DAPagos.ObtenerCredito(pagoCredito, connection);

                transactionWrapper.Commit();
            }
            
            // Actualizar el pago del credito
            pagos = new Pagos();
            // Pagos is replaced, not appended to.
            pagos.Add(pago);
            pagoCredito.Pagos = pagos;

            return true;
        }

        /// <summary>
        /// Checks that the credit payment exists and isn't cancelled or sent, then removes the
        /// link. The removal is passed null for both the connection and the transaction, so it runs
        /// outside the read connection.
        /// </summary>
        public static bool EliminarPagoCobranzaDeCredito(uint idPago, uint idPagoCredito)
        {
            // Comprobante de permisos
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_COBRANZA_CARGO_PAGOS_CREDITOS);
            using (ConnectionWrapper connectionWrapper = new ConnectionWrapper(Globales.ConnectionString))
            {
                var connection = connectionWrapper.Connection;
                PagoCredito pagoUltracredito = DAPagos.ObtenerCredito(idPagoCredito, connection);
                if (pagoUltracredito == null)
                    throw new ZeionException(Properties.Resources.PagoCreditoNoExiste);

                if(pagoUltracredito.Status == StatusPagoCredito.Cancelado)
                    throw new ZeionException(Properties.Resources.PagoCreditoCanceladoNoCargar, pagoUltracredito.Referencia, pagoUltracredito.ReferenciaCredito);

                if(pagoUltracredito.Status == StatusPagoCredito.Enviado)
                    throw new ZeionException(Properties.Resources.PagoCreditoEnviadoNoModificar, pagoUltracredito.Referencia, pagoUltracredito.ReferenciaCredito);
            }

            return DAPagos.EliminarPagoCobranzaDeCredito(idPago, idPagoCredito, idUsuario, null, null);
        }
        
        /// <summary>
        /// Checks the cancel permission, then passes the observations and the user id to the
        /// cancellation.
        /// </summary>
        public static PagoCredito CancelarPagoCredito(uint idPago, string observaciones)
        {
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CANCELAR_PAGOS);

            return DAPagos.CancelarCredito(idPago, observaciones, idUsuario, null, null);
        }

        /// <summary>
        /// Obtiene la informacion de un comprobante
        /// </summary>
        /// <param name="id">Id del comprobante a buscar.</param>
        /// <returns></returns>
        public static Comprobante ObtenerComprobante(uint id)
        {
            // Passes a null connection, as every lookup below does.
            return DAComprobantes.Obtener(id, null);
        }

        /// <summary>
        /// Fills the given registro; the bool result comes from DAComprobantes.
        /// </summary>
        public static bool ObtenerComprobante(Comprobante registro)
        {
            return DAComprobantes.Obtener(registro, null);
        }


        public static Comprobante ObtenerComprobantePorFolio(TipoComprobante tipo, string serie, uint folio)
        {
            // Searches by type, series and folio in one call.
            return DAComprobantes.ObtenerPorFolio(tipo, serie, folio, null);
        }

        public static bool ObtenerComprobantePorFolio(Comprobante registro)
        {
            // Fills the given registro using its own type, series and folio; the bool result comes
            // from DAComprobantes.
            return DAComprobantes.ObtenerPorFolio(registro, null);
        }

        public static Comprobantes ObtenerComprobantes(TipoComprobante tipo,
            uint idMovimiento, uint idVenta, uint idRazonSocial, uint idDireccion, string serie, uint folio,
            DateTime fechaInicial, DateTime fechaFinal,
            OrigenComprobante origen = OrigenComprobante.Todos, StatusComprobante status = StatusComprobante.Todos,
            uint pagina = 0, uint registros = 0)
        {
            // Forwards all filters unchanged, including the paging values.
            return DAComprobantes.Obtener(tipo, idMovimiento, idVenta, idRazonSocial, idDireccion, serie, folio, fechaInicial, fechaFinal, origen, status, pagina, registros, null);
        }


        public static EmisionComprobantes ObtenerComprobantesParaEmitir(TipoComprobante tipo,
            uint idMovimiento, uint idVenta, uint idRazonSocial, uint idDireccion, string serie, uint folio,
            DateTime fechaInicial, DateTime fechaFinal,
            OrigenComprobante origen = OrigenComprobante.Todos, StatusComprobante status = StatusComprobante.Todos,
            uint pagina = 0, uint registros = 0)
        {
            // Takes the same filters as ObtenerComprobantes but returns them as an emission set.
            return DAComprobantes.ObtenerParaEmitir(tipo, idMovimiento, idVenta, idRazonSocial, idDireccion, serie, folio, fechaInicial, fechaFinal, origen, status, pagina, registros, null);
        }


        /// <summary>
        /// Obtiene los comprobantes asociados con una venta
        /// </summary>
        /// <param name="tipo">Tipo de comprobante a obtener</param>
        /// <param name="idVenta">Id de la venta de la cuál obtener la lista de comprobantes</param>
        /// <param name="status">Filtra por estatus del comprobante</param>
        /// <returns>Returna una lista con todos los comprobantes activos</returns>
        public static Comprobantes ObtenerComprobantesPorVenta(TipoComprobante tipo, uint idVenta, StatusComprobante status = StatusComprobante.Todos)
        {
            // Only type, sale and status filter here; the remaining arguments are zeros, series
            // "0", DateTime.MinValue dates, all origins and no paging.
            return DAComprobantes.Obtener(tipo, 0, idVenta, 0, 0, "0", 0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Todos, status, 0, 0, null);
        }

        /// <summary>
        /// Obtiene el historial de comprobantes emitidos para un cliente
        /// </summary>
        /// <param name="idCliente">Cliente al que se le consultará su historial de comprobantes emitidos</param>
        /// <param name="tipo">Tipo de comprobante</param>
        /// <returns>Retorna todos los comprobantes del cliente</returns>
        public static Comprobantes ObtenerComprobantesPorCliente(uint idCliente, TipoComprobante tipo)
        {
            // Forwards the customer and type.
            return DAComprobantes.ObtenerPorCliente(idCliente, tipo, null);
        }
    }
}
