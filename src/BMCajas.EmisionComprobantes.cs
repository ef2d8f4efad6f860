using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zeion.Log;

namespace Evlatia.DataLibrary
{
    public partial class BMCajas
    {
        #region COMPROBANTES

        /// <summary>
        /// Emite un comprobante con los datos capturados para la emisión y retorna una clase para poder obtener el timbre y guardar archivos del mismo.
        /// </summary>
        /// <param name="opciones">Datos capturados para la emisión del comprobante.</param>
        /// <returns>Retorna la información de los archivos del comprobante emitido.</returns>
        public static Comprobante EmitirComprobante(EmisionComprobante opciones, string email, string t1, string t2, string t3, int regimenfiscal, bool preview = false)
        {
            // The stored invoice is read before the transaction opens, so the null check inside
            // the using block only runs after a connection is opened.
            EmisionComprobante eComprobante = DAComprobantes.ObtenerParaEmitir(opciones.Id);
            uint IdEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
            bool ticket = false;

            // validar datos capturados
            using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = tw.Connection;

                // consultar si existe comprobante
                if (eComprobante == null)
                    throw new ZeionException(Properties.Resources.ComprobanteNoLocalizado);

                uint idClient = DAComprobantes.ObtenerIdClientePorVenta(eComprobante.IdVenta);

                // guardar email 
                DAClientes.Guardardesdecaja(idClient, email, t1, t2, t3, null, null);

                // oh no! no se puede editar un comprobante cancelado
                if (eComprobante.Status == StatusComprobante.Cancelado)
                    throw new ZeionException(Properties.Resources.ComprobanteCanceladoNoEdicion);
                // obtener timbre si ya fué emitido
                if (eComprobante.Status == StatusComprobante.Emitido)
                {
                    // An issued invoice is returned with its stamp and nothing else is changed,
                    // but the client email above has already been saved.
                    eComprobante.Timbre = DAComprobantes.ObtenerTimbre(opciones.Id);
                    // RE: las facturas ya emitidas no se pueden editar porque podrían estar generando un problema
                    return eComprobante;
                }
                // recuperar los pagos para validar y facturar
                // RE: los pagos que me llegen los recupero, son los pagos elegidos a facturar
                eComprobante.Pagos = opciones.Pagos != null ? opciones.Pagos : DAPagos.ObtenerPorVenta(eComprobante.IdVenta, StatusPago.Todos);
                // validar que existan los datos del cheque de cada pago antes de guardar.
                bool tieneCheques = eComprobante.Pagos.Exists(ca => ca.Status == StatusPago.Parcial);
                // validar datos de cheques
                if (tieneCheques)
                {
                    foreach (Pago item in eComprobante.Pagos)
                    {
                        bool esmetodocheque =
                            DAMetodosPago.Obtener(item.IdMetodoPago).EsCheque == Logical.Si;

                        // A cheque-type payment needs its cheque data unless it is Parcial or
                        // Cancelado; one missing entry stops the whole emission.
                        if (esmetodocheque
                            && item.Cheque == null
                            && !((item.Status == StatusPago.Parcial) || (item.Status == StatusPago.Cancelado)))
                            throw new ZeionException(Properties.Resources.FaltaInfoChequeCobrarAlEntregarModificarPago);
                    }
                }

                // quitar los pagos que ya no vayan a aparecer en el comprobante, pagado por nota de crédito o anticipo
                Pagos tmpPagos = new Pagos();

                foreach (var item in eComprobante.Pagos)
                {
                    // Only Pagado, Procesando, Aplicado and Devolucion payments stay on the
                    // invoice; all other statuses are dropped before discounts are gathered.
                    if (item.Status != StatusPago.Pagado &&
                        item.Status != StatusPago.Procesando &&
                        item.Status != StatusPago.Aplicado &&
                        item.Status != StatusPago.Devolucion)
                        continue;

                    tmpPagos.Add(item);
                }

                // If every payment is filtered out the list is empty but not null, and the
                // discount block below is skipped, so Descuentos keeps its earlier value.
                eComprobante.Pagos = tmpPagos;

                //recuperar comprobantes cancelados del cliente que también se aplicaron en los descuentos
                if (eComprobante.Pagos != null && eComprobante.Pagos.Count > 0)
                {
                    eComprobante.Descuentos = new Pagos();

                    foreach (var item in eComprobante.Pagos)
                    {
                        // Method 11 is treated here as payment by credit balance; each such
                        // payment pulls in the paid payments of the invoice the balance came from,
                        // together with their stamps, as discounts.
                        if (item.IdMetodoPago == 11)
                        {
                            SaldoAFavor tSaldoAFavor = DASaldosAFavor.Obtener(item.IdSaldoAFavor);
                            // A credit balance whose origin is a service order yields 0, and so
                            // does a missing balance, so neither adds discounts; only a balance
                            // that came from an invoice adds that invoice's paid payments.
                            uint comprobanteProcedencia = tSaldoAFavor == null || tSaldoAFavor.Origen == TipoOrigenSaldoAFavor.OrdenServicio ? 0 : tSaldoAFavor.IdOrigen;

                            if (comprobanteProcedencia != 0)
                            {
                                var tmpDescuentos = DAPagos.ObtenerPorVenta(comprobanteProcedencia)
                                    .FindAll(x => x.Status == StatusPago.Pagado);

                                foreach (Pago item2 in tmpDescuentos)
                                {
                                    //obtener comprobante
                                    item2.Comprobante = DAComprobantes.Obtener(item2.IdComprobante, conexion);

                                    // Payments with no invoice, or with invoice id 0, are still
                                    // added as discounts, only without a stamp.
                                    if (item2.Comprobante != null && item2.Comprobante.Id != 0)
                                        item2.Comprobante.Timbre = DAComprobantes.ObtenerTimbre(item2.IdComprobante, conexion);

                                    eComprobante.Descuentos.Add(item2);
                                }
                            }
                        }
                    }
                }

                // recuperar el sustituido si es que éste hace referencia a otro
                Timbre t = DAComprobantes.ObtenerSustituido(eComprobante.Id, conexion);
                if (t != null)
                {
                    eComprobante.Sustituye = DAComprobantes.Obtener(t.IdComprobante, conexion);
                    eComprobante.Sustituye.Timbre = t;
                }

                // recupero la direccion del cliente, esta es la direccion de donde se archivaron los comprobantes para tomar su serie y folio
                if (eComprobante.Direccion == null)
                {
                    Direccion dir = DADirecciones.ObtenerDireccion(eComprobante.IdDireccion);

                    if (dir != null)
                        eComprobante.Direccion = new Lugar(dir);
                }

                // verificar si cambió el cliente en el comprobante
                if (opciones.IdDireccion == eComprobante.IdDireccion)
                    opciones.Direccion = eComprobante.Direccion;
                else if (opciones.IdDireccion != 0) // si el cliente seleccionó una dirección anteriormente capturada habría que inicializar la dirección del comprobante para validar después y actualizar si fuera necesario
                {
                    if (opciones.Direccion == null)
                        opciones.Direccion = DADirecciones.ObtenerLugar(opciones.IdDireccion);
                }
                else // significa que el cliente desea agregar una nueva dirección 
                { 
                    // actualizar el comprobante que se está modificando también
                    opciones.IdDireccion = eComprobante.IdDireccion;
                    opciones.Direccion = eComprobante.Direccion;
                }

                // verificar si cambiaron los datos de rfc 
                if (
                    !(string.Compare(opciones.RFC, eComprobante.RFC, true) == 0
                    && string.Compare(opciones.RazonSocial, eComprobante.RazonSocial, true) == 0
                    && opciones.IdDireccion == eComprobante.IdDireccion)
                    || !opciones.Direccion.EsEquivalente(eComprobante.Direccion)
                    )
                {
                    // actualizar los datos del rfc en tabla comprobante
                    eComprobante.IdRazonSocial = opciones.IdRazonSocial;
                    eComprobante.RFC = opciones.RFC;
                    eComprobante.RazonSocial = opciones.RazonSocial;
                    eComprobante.Direccion = opciones.Direccion;
                    eComprobante.IdDireccion = opciones.IdDireccion;

                    uint idCliente = DAComprobantes.ObtenerIdClientePorVenta(eComprobante.IdVenta);
                    // The re-save runs inside the open transaction scope, and a failed save stops
                    // emission before any stamp is requested.
                    if (!GuardarComprobanteValidado(idCliente, regimenfiscal, eComprobante))
                        throw new ZeionException(Properties.Resources.ComprobanteNoGuardado);
                }

                // guardar datos del comprobante
                eComprobante.IdCaja = (int)(opciones.IdCaja > 0 ? (uint)opciones.IdCaja : DASucursales.ObtenerSucursalPorVenta(eComprobante.IdVenta).Id);

                Sucursal s;

                //recuperar información necesaria para validar y facturar
                //consultar comprobantes para esta venta
                if (eComprobante.Tipo == TipoComprobante.CFDIPagosv3 || eComprobante.Tipo == TipoComprobante.CFDINotaCreditoCartera)
                {
                    eComprobante.Relacionado = opciones.Relacionado != null ? opciones.Relacionado : DAComprobantes.EObtenerPorVenta(eComprobante.IdVenta, TipoComprobante.CFDI, OrigenComprobante.Externo1);
                    eComprobante.Relacionado.ForEach(r => r.Timbre = DAComprobantes.ObtenerTimbre(r.Id));
                    eComprobante.Relacionado.ForEach(rp => rp.Pagos = DAPagos.ObtenerPorVenta(rp.IdVenta, StatusPago.Pagado));

                    // esta iniciando agregar las relaciones de las notas de crédito
                    eComprobante.TipoRelacion = opciones.TipoRelacion;

                    s = BMSucursales.ObtenerSucursal(DASucursales.ObtenerSucursalPorVenta(eComprobante.IdVenta).Id);
                    eComprobante.IdFacturacionDir = s.IdDireccion;
                    // A blank email list falls back to the first related invoice's emails; a null
                    // list throws on Trim.
                    eComprobante.Emails = opciones.Emails.Trim() != "" ? opciones.Emails : eComprobante.Relacionado[0].Emails;

                    if (eComprobante.Tipo == TipoComprobante.CFDIPagosv3)
                    {
                        // Payment receipts take the payment form from the first payment in their
                        // payment info; the SAT key must be a numeric string for Convert.ToInt32.
                        List<ComprobantePago> infoPagos = ObtenerInfoPagos(eComprobante.Id);
                        ComprobantePago comprobantepago = infoPagos[0];
                        Pago pago = ObtenerPago(comprobantepago.IdPago);
                        MetodoPago metodopago = ObtenerMetodoPago(pago.IdMetodoPago);
                        eComprobante.FormaPago = metodopago.Nombre;
                        eComprobante.FormaPagoEnum = Convert.ToInt32(metodopago.ClaveSAT);
                    }
                    else
                    {
                        eComprobante.FormaPago = eComprobante.Relacionado[0].FormaPago;
                        eComprobante.FormaPagoEnum = eComprobante.Relacionado[0].FormaPagoEnum;
                    }

                    eComprobante.CuentaPago = eComprobante.Relacionado[0].CuentaPago;
                    eComprobante.MetodoPago = eComprobante.Relacionado[0].MetodoPago;
                    eComprobante.CondicionesPago = eComprobante.Relacionado[0].CondicionesPago;
                    eComprobante.MetodoPagoNombre = eComprobante.Relacionado[0].MetodoPagoNombre;
                    eComprobante.UsoCFDI = eComprobante.Relacionado[0].UsoCFDI;
                    eComprobante.NombreUsoCFDI = eComprobante.Relacionado[0].NombreUsoCFDI;
                    // Always 1: this receipt already sums all payments made so far, so it shows a
                    // single installment.
                    eComprobante.NumeroParcialidades = 1; //solo se muestra una parcialidad del total de pagos, ese comprobante ya esta sumando todos los pagos que ha metido en el momento
                }
                else
                {
                    eComprobante.Emails = opciones.Emails;
                    eComprobante.CuentaPago = opciones.CuentaPago;
                    eComprobante.FormaPago = opciones.FormaPago;
                    eComprobante.FormaPagoEnum = opciones.FormaPagoEnum;
                    eComprobante.MetodoPago = opciones.MetodoPago;
                    eComprobante.MetodoPagoNombre = opciones.MetodoPagoNombre;
                    eComprobante.CondicionesPago = opciones.CondicionesPago;
                    eComprobante.NumeroParcialidades = opciones.NumeroParcialidades;
                    eComprobante.UsoCFDI = opciones.UsoCFDI;
                    eComprobante.NombreUsoCFDI = opciones.NombreUsoCFDI;

                    Caja caja = ObtenerCaja((uint)eComprobante.IdCaja);
                    s = BMSucursales.ObtenerSucursal(caja.IdSucursal);
                    eComprobante.IdFacturacionDir = s.IdDireccion;
                }

                // recuperar la dirección de facturacion por timbre si es que no existe (todas las anteriores campañas de timbres lo necesitan para poder alimentar a las facturas timbradas/sellas)
                if (eComprobante.FacturacionDir == null)
                {
                    eComprobante.FacturacionDir = DADirecciones.ObtenerDireccionFacturacion(eComprobante.IdFacturacionDir);
                    eComprobante.FacturacionDir.Descripcion = s.Nombre;
                }
                // s is set in both branches above, so it is never unassigned here; a branch with
                // id 95 emits in ticket mode.
                ticket = s.Id == 95;
                // recuperar la información de la venta para las formas de crédito
                eComprobante.FormaCredito = DAFormasCredito.ObtenerPorComprobante(eComprobante.Id);
                // Credit forms 3, 18 and 19 mark the invoice as Ultracredito; a sale with no
                // credit form throws here.
                eComprobante.EsUltracredito = eComprobante.FormaCredito.Id == 3 ||
                            eComprobante.FormaCredito.Id == 18 ||
                            eComprobante.FormaCredito.Id == 19;

                tw.Commit();
            }

            // The transaction is already committed here, so the client email and any re-saved tax
            // data stay stored even if the preview or the emission below fails.
            if (preview)    // previsualizar factura
                return ApalachesFacturas.generacionfactura.clscfd.FACTURAdatos(eComprobante, !preview, ticket);
            else // emitir factura
                return EmitirComprobanteValidado(eComprobante, null, ticket);
        }

        /// <summary>
        /// Emite un comprobante con los datos capturados en la clase.
        /// </summary>
        /// <param name="comprobante">Comprobante que será emitido.</param>
        /// <returns>Retorna un comprobante con los datos del timbre y archivos para guardar en el sistema.</returns>
        public static Comprobante EmitirComprobanteValidado(EmisionComprobante comprobante, Comprobante original = null, bool ticket = false)
        {
            EmisionComprobante eComprobante = ApalachesFacturas.generacionfactura.clscfd.FACTURAdatos(comprobante, true, ticket);
            // Emission counts as failed unless a stamp with a UUID comes back; the exception
            // carries the series and folio so the cash desk can tell which invoice did not issue.
            if (eComprobante == null || eComprobante.Timbre == null || eComprobante.Timbre.UUID == null)
                throw new ZeionException(Properties.Resources.ComprobanteNoEmitidoNoUtilizar, comprobante.Serie, comprobante.Folio);

            Timbre timbre = eComprobante.Timbre; /* En este punto eComprobante recibe el timbre y datos de emisión */
            // The stamp date, UUID and file names are stored first, so the status changes to
            // issued only after the database holds the stamp data.
            comprobante.Timbre = DAComprobantes.Emitir(comprobante.Id, timbre.Fecha, timbre.UUID, eComprobante.NombreXML, eComprobante.NombrePDF, BMPersonal.ObtenerIdEmpleadoEnSesion());
            comprobante.Status = StatusComprobante.Emitido;

            // Guardar datos de la factura 
            bool guardar = DAComprobantes.AdicionalInfoComprobante(comprobante.Id, comprobante.Emails, 
                comprobante.CuentaPago, comprobante.FormaPago, comprobante.FormaPagoEnum, 
                comprobante.MetodoPago, comprobante.MetodoPagoNombre, 
                comprobante.CondicionesPago, comprobante.NumeroParcialidades, comprobante.UsoCFDI,
                comprobante.NombreUsoCFDI, comprobante.IdCaja == 0 ? 1 : comprobante.IdCaja);

            // The email goes out only after the stamp and invoice data are stored, so a failure to
            // send never blocks the issued invoice from being recorded.
            ApalachesFacturas.generacionfactura.clscfd.mandarcorreo(
                    "facturacion@example.com",
                    comprobante.Emails,
                    "smtp.gmail.com",
                    "facturacion@example.com",
                    "<SMTP_PASSWORD>",
                    comprobante.NombrePDF,
                    comprobante.NombreXML,
                    comprobante.RazonSocial,
                    comprobante.Serie + Convert.ToString(comprobante.Folio),
                    Convert.ToString(comprobante.Timbre.Fecha),
                    comprobante.Importe);

            return comprobante;
        }

        /// <summary>
        /// Actualiza los datos del pago del comprobante para poder generar de nuevo el comprobante.
        /// </summary>
        /// <param name="comprobante">Comprobante seleccionado que será modificado.</param>
        /// <param name="metodo">Método de pago seleccionado.</param>
        /// <param name="cheque">Datos para actualizar el cheque si es que existe.</param>
        /// <returns></returns>
        public static Pago ActualizarPagoComprobante(Comprobante comprobante, MetodoPago metodo, Cheque cheque, uint idMovimiento = 0)
        {
            // Obtener idempledo, validar permisos
            uint IdEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            Comprobante original = null;
            //capturar nuevos datos del pago
            using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString))
            {
                // Abrir conexion para realizar rollback si es necesario
                var conexion = tw.Connection;
                var transaction = tw.Transaction;

                // recuperar el pago del comprobante
                Pago pago = DAPagos.ObtenerPorComprobante(comprobante.Id, conexion);

                // oh no! no existe el pago
                if (pago == null)
                    throw new ZeionException(Properties.Resources.PagoNoLocalizado);

                // oh no! no se puede editar un pago cancelado
                if (pago.Status == StatusPago.Cancelado)
                    throw new ZeionException(Properties.Resources.PagoCancelado);

                // valida que nuestro comprobante no sea por anticipo
                if (pago.IdMetodoPago == 11)
                    throw new ZeionException("No se pueden modificar pagos realizados con saldo a favor.");

                // oh no! no seleccionó método de pago
                if (metodo == null)
                    throw new ZeionException(Properties.Resources.MetodoPagoNoExiste);

                // el pago capturado fue el mismo
                if (pago.IdMetodoPago == metodo.Id && metodo.EsCheque == Logical.No)
                    throw new ZeionException(Properties.Resources.PagoNoCambioNoGuardado);

                // oh no! no se puede editar un comprobante cancelado
                // esto no debería ocurrir por que si no hay comprobante no aparecen los botones
                if (comprobante.Status == StatusComprobante.Cancelado)
                    throw new ZeionException(Properties.Resources.ComprobanteCanceladoNoUtilizar);

                // ok, el comprobante ya fué emitido previamente (creo que solo una vez puede ser emitido y en caso de modificar su rfc cancelarlo), cancelar
                if (comprobante.Status == StatusComprobante.Emitido)
                {
                    // en el proceso manual de cancelación las secuencias (series y folios) tenian que
                    // irse para atrás pero en el automático ya no hace falta y queda cada secuencia utilizada
                    int secuencias = 0;
                    // idMovimiento defaults to 0; the movement is needed for branch and VAT, so a
                    // caller of an issued invoice must pass a real one.
                    MovimientoCaja movimiento = DAMovimientos.Obtener(idMovimiento);
                    Sucursal sucursal = DASucursales.ObtenerSucursal(movimiento.IdSucursal, conexion);
                    Region region = DARegiones.ObtenerRegion(sucursal.IdRegion, conexion);
                    decimal iva = region.IVA;

                    //recuperar comprobante
                    Comprobantes comprobantes = DAComprobantes.ObtenerPorVenta(pago.IdVenta, TipoComprobante.Factura, conexion);

                    // The first issued external invoice of the sale is the one replaced; without
                    // one, nothing is cancelled.
                    foreach (Comprobante item in comprobantes)
                    {
                        if (item.Status == StatusComprobante.Emitido && item.Origen == OrigenComprobante.Externo1)
                        {
                            original = item;
                            break;
                        }
                    }


                    if (original == null)
                        throw new ZeionException(Properties.Resources.ComprobanteNoLocalizado);

                    // cancelar comprobante y asociar a pagos
                    pago.Tipo = TipoPago.Parcial;

                    //generar nuevo comprobante anterior
                    pago.Comprobante = GenerarComprobantePorPago(movimiento, sucursal, pago, iva, ref secuencias, original);

                    // recuperar datos de la parcialidad
                    Comprobante comprobante_parcialidad = pago.Comprobante;
                    if (comprobante_parcialidad != null)
                    {
                        // guardar comprobante y asociar al timbre
                        Conceptos conceptos_comprobante_parcialidad = comprobante_parcialidad.Conceptos;

                        // recuperar el primer concepto
                        Concepto con_comprobante_parcialidad = null;
                        if (conceptos_comprobante_parcialidad != null && conceptos_comprobante_parcialidad.Count > 0)
                            con_comprobante_parcialidad = conceptos_comprobante_parcialidad[0];

                        comprobante_parcialidad.ModificadoPor = IdEmpleado;

                        // The concept is saved only after the invoice, because it needs the id the
                        // save gives the invoice.
                        if (!DAComprobantes.Guardar(comprobante_parcialidad, conexion, transaction))
                            throw new ZeionException(Properties.Resources.ComprobantePagoParcialNoGuardado);

                        // asignar el nuevo id al después de guardar el comprobante
                        uint id = comprobante_parcialidad.Id;

                        // guardar concepto
                        if (con_comprobante_parcialidad != null)
                        {
                            // asignar nuevo id
                            con_comprobante_parcialidad.IdComprobante = id;

                            // guardar
                            DAComprobantes.Guardar(con_comprobante_parcialidad, conexion, transaction);

                            // asignar concepto al comprobante
                            if (conceptos_comprobante_parcialidad == null)
                                conceptos_comprobante_parcialidad = new Conceptos();

                            // The concept is added back only when the list is empty, so it is
                            // never duplicated.
                            if (conceptos_comprobante_parcialidad.Count < 1)
                                conceptos_comprobante_parcialidad.Add(con_comprobante_parcialidad);

                            comprobante_parcialidad.Conceptos = conceptos_comprobante_parcialidad;
                        }

                        // Cancelar comprobante y asociar al id de sustitución
                        if (!DAComprobantes.Cancelar(comprobante.Id, IdEmpleado, conexion, transaction))
                            throw new ZeionException(Properties.Resources.ComprobanteNoCancelado);

                        DAComprobantes.AsociarPorSustitucion(comprobante_parcialidad.Id, comprobante.Id, IdEmpleado, conexion, transaction);


                        // asociar comprobante al pago para saber dónde está guardado

                        // asociar comprobante para diferenciar
                        if (original != null)
                            DAPagos.AsociarComprobanteParcialidad(pago.Id, id, original.Serie, original.Folio, original.Status, conexion, transaction);
                    }
                }

                // The method changes only after any replacement invoice is in place; a failure
                // rolls back the replacement as well.
                if (!DAPagos.ActualizarPago(pago.Id, metodo.Id, IdEmpleado, 0, conexion, transaction))
                    throw new ZeionException(Properties.Resources.PagoNoActualizadoNoContinuar);

                // validar método de pago el tipo cheque deberá tener el campo de cheque capturado
                // validar para guardar
                if (metodo.EsCheque == Logical.Si)
                {
                    // valido para guardar
                    if (cheque == null || cheque.IdBanco < 1 || String.IsNullOrWhiteSpace(cheque.Folio))
                        throw new ZeionException(Properties.Resources.FaltaInfoChequePagoNoAplicado);

                    cheque.IdPago = pago.Id;
                    cheque.ModificadoPor = IdEmpleado;

                    if (!DACheques.Guardar(cheque, conexion, transaction))
                        throw new ZeionException(Properties.Resources.ChequeNoGuardadoNoContinuar);
                }
                else
                {
                    // eliminar algún cheque que exista aún así anteriormente guardado
                    if (pago.Cheque != null)
                    {
                        if (cheque != null)
                            cheque.Id = pago.Cheque.Id;
                        DACheques.Eliminar(pago.Cheque.Id, IdEmpleado, conexion, transaction);
                    }
                }

                // guardar cambios
                tw.Commit();

                // recuperar y regresar el pago
                return DAPagos.Obtener(pago.Id, conexion);
            }
        }

        /// <summary>
        /// Cambiar la fecha de captura sin importar si ya fué emitida la factura.
        /// </summary>
        /// <param name="idComprobante">Id del comprobante existente.</param>
        /// <param name="fecha">Fecha que será actualizada en el comprobante.</param>
        /// <returns>Devuelve un booleano si el cambio fué exitoso.</returns>
        public static bool CambiarFechaComprobante(uint idComprobante, DateTime fecha)
        {
            // No status check: the date changes even for an issued invoice.
            return DAComprobantes.CambiarFecha(idComprobante, fecha, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

         /// <summary>
        /// Cancela un comprobante seleccionado.
        /// </summary>
        /// <param name="idComprobante">Id del comprobante seleccionado para cancelar.</param>
        /// <returns></returns>
        public static Comprobante CancelarComprobante(uint idComprobante)
        {
            // Localizar comprobante para cancelar
            Comprobante comprobante = DAComprobantes.Obtener(idComprobante);

            // oh no no existe
            if (comprobante == null)
                throw new ZeionException(Properties.Resources.ComprobanteNoLocalizado);

            //cancelar
            return CancelarComprobante(comprobante);
        }

        /// <summary>
        /// cancela un comprobante emitido
        /// </summary>
        /// <param name="comprobante">comprobante emitido a cancelar</param>
        /// <returns></returns>
        protected static Comprobante CancelarComprobante(Comprobante comprobante)
        {
            // Obtenner datos necesarios para la cancelación 
            //------------------------------------------------------

            //Obtener id del comprobante
            uint id = comprobante.Id;

            // Obtener id del petsonal
            uint IdEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();

            // bandera de saber si hubo o no cambio
            bool r = false;

            // Cancelar comprobante solo si no está cancelado ya
            if (comprobante.Status != StatusComprobante.Cancelado)
            {
                using (TransactionWrapper tw = new TransactionWrapper(Globales.ConnectionString))
                {
                    // si es una nota de crédito cancelar el saldo a favor hecho
                    if (comprobante.Tipo == TipoComprobante.CFDINotaCreditoCartera)
                    {
                        // A credit note can be cancelled only with its credit balance: it must
                        // exist, be active and equal the note's amount, or nothing is cancelled.
                        SaldoAFavor saldoaFavor = DASaldosAFavor.ObtenerPorOrigen(TipoOrigenSaldoAFavor.NotaCreditoCartera, id, tw.Connection);
                        if (saldoaFavor == null)
                            throw new ZeionException(Properties.Resources.NotaCreditoNoSaldoAFavorNoCancelar);

                        if (saldoaFavor.Status == Status.Cancelado)
                            throw new ZeionException(Properties.Resources.NotaCreditoSaldoAFavorCanceladoNoCancelar);

                        // validar que el saldo a favor sea el mismo importe que la nota de crédito
                        if (saldoaFavor.Saldo != comprobante.Importe)
                            throw new ZeionException(Properties.Resources.SaldoAFavorDifiereNotaCreditoNoCancelar);

                        // cancelar saldo a favor, hay que validar el null por que primero se guardaba el id_saldo_a_favor
                        // despes sólo se anexo en origen #NotaCrédito, Carter-Factura_X-X
                        DASaldosAFavor.Cancelar(saldoaFavor.Id, IdEmpleado, tw.Connection, tw.Transaction);
                    }

                    // cancelar comprobante
                    if (!DAComprobantes.Cancelar(id, IdEmpleado, tw.Connection, tw.Transaction))
                        throw new ZeionException(Properties.Resources.ComprobanteNoCancelado);

                    tw.Commit();
                }
                // anotar que hubo cambios hasta este punto de cancelar el comprobante
                r = true;
            }


            // validar el estado del timbre
            Timbre timbre = DAComprobantes.ObtenerTimbre(id);
            // Until the stamp itself reads cancelled the invoice is not reloaded, so the caller
            // gets the object as passed in.
            if (timbre == null || timbre.Status != Status.Cancelado)
            {
                // mientras el timbre no esté cancelado no se recupera de nuevo el comprobante
                r = false;
            }

            // recuperar comprobante para validar cancelación
            if (r)
                ObtenerComprobante(comprobante);

            // al final siempre es necesario regresar el comprobante
            return comprobante;
        }

        /// <summary>
        /// VErifica que despues de una cancelacion no quede un comprobante aun existente no cancelado.
        /// </summary>
        /// <param name="idVenta"></param>
        public static void VerificarComprobantesCanceladosPorVenta(uint idVenta)
        {
            // The arguments of 0, "0" and MinValue are passed together with the Cancelado status
            // for a single sale.
            var comprobantes = DAComprobantes.Obtener(
                    TipoComprobante.Todos,
                     0,
                    idVenta,
                    0,
                    0,
                     "0",
                    0,
                    DateTime.MinValue,
                    DateTime.MinValue,
                    OrigenComprobante.Todos,
                    StatusComprobante.Cancelado);

            // Each item goes through the same cancel path, so cancelled ones only get their stamp
            // checked.
            foreach (Comprobante item in comprobantes)
            {
                CancelarComprobante(item);
            }
        }
        #endregion
    }
}
