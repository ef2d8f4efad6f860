/*
 * Issues vouchers for sales and saves vouchers and credit notes with their tax name and address.
 * GenerarComprobantePorVenta checks the sale and has the data layer generate its vouchers. It may
 * link a credit-note invoice by substitution, save partial-payment receipts in one transaction, or
 * report the invoice to the CrediErp web service. GuardarComprobante and GuardarNotaCredito block
 * edits to cancelled or emitted folios, then reach the protected GuardarComprobanteValidado
 * through its transactional public overload. ProcesarNotaCredito splits the amount into subtotal
 * and tax, saves the note and creates a matching saldo a favor.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Net.Mail;
using Zeion;
using Zeion.Data;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;
using System.Data.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Properties;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using TorrevelFacturas.WebserviceCrediErp;
using Pago = Evlatia.Entities.Pago;




namespace Evlatia.DataLibrary
{
    public partial class BMCajas
    {
        /// <summary>
        /// Returns every stored voucher of the sale. A sale already invoiced returns early. A
        /// cancelled sale or a layaway throws, and so does any pending payment on a sale that is
        /// not on credit.
        /// </summary>
        public static Comprobantes GenerarComprobantePorVenta(uint idVenta, uint idMovimientoCaja)
        {
            Pagos pagos;
            // When VentaFacturada is true, the sale's stored vouchers are returned and none of the
            // later steps run.
            if (DAComprobantes.VentaFacturada(idVenta))
                return ObtenerComprobantes(TipoComprobante.Ninguno, 0, idVenta, 0, 0, string.Empty,
                    0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Ninguno, StatusComprobante.Ninguno, 0, 0);
            if (DAComprobantes.VentaCancelada(idVenta))
                throw new ZeionException(Resources.VentaCanceladaNoComprobante);
            if (DAComprobantes.VentaEsApartado(idVenta))
                throw new ZeionException(Resources.ApartadoNoComprobante);
            pagos = DAPagos.ObtenerPorVenta(idVenta);
            // Credit sales skip this check. For other sales a single pending payment throws before
            // anything is written.
            if (!DAComprobantes.VentaCredito(idVenta))
                foreach (Pago p in pagos)
                    if (p.Status == StatusPago.Pendiente)
                        throw new ZeionException(Resources.VentaNoPagadaNoComprobante);
            // The Factura of origin Venta is the invoice whose Serie and Folio go onto
            // partial-payment records and into the web service request.
            Comprobantes cs = DAComprobantes.GenerarComprobantePorVenta(idVenta, idMovimientoCaja, BMPersonal.ObtenerIdEmpleadoEnSesion());
            Comprobante regular = cs.Find(c => c.Tipo == TipoComprobante.Factura && c.Origen == OrigenComprobante.Venta);
            // Max gives the largest paid PAGO payment by Pago's ordering, or null when none match.
            // Substitution happens only when that payment has method id 11 and its saldo a favor
            // came from a credit note.
            Pago mayorEfectivo = pagos.FindAll(p => p.Status == StatusPago.Pagado && p.Tipo == TipoPago.PAGO).Max();
            if (mayorEfectivo != null)
                if (mayorEfectivo.IdMetodoPago == 11)
                {
                    SaldoAFavor s = null;

                    if (mayorEfectivo.IdSaldoAFavor != 0)
                        s = DASaldosAFavor.Obtener(mayorEfectivo.IdSaldoAFavor);
                    if (s != null)
                        if (s.Origen == TipoOrigenSaldoAFavor.NotaDeCredito)
                        {
                            // s.IdOrigen sits where the ObtenerComprobantes calls pass the sale
                            // id, so this fetches that sale's Factura. The first match, if any, is
                            // linked to the regular invoice.
                            Comprobantes cns = DAComprobantes.Obtener(TipoComprobante.Factura, 0,
                                s.IdOrigen, 0, 0, "0", 0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Venta, 0, 0, 0);
                            Comprobante nc = (cns != null && cns.Count > 0 ? cns[0] : null);
                            if (nc != null)
                                DAComprobantes.AsociarPorSustitucion(regular.Id, nc.Id, BMPersonal.ObtenerIdEmpleadoEnSesion());
                        }
                }

            uint idempleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
            // Receipts are built only when some payment is ENCURSO and no payment has method id 5.
            // When a method-5 payment exists, the web service block below runs instead.
            Pago encursoMayor = pagos.FindAll(p => p.Status == StatusPago.ENCURSO).Max();
            Pago eUlt = pagos.FindAll(p => p.IdMetodoPago == 5).Max();
            if (encursoMayor != null && eUlt == null)
                using (TransactionWrapper t = new TransactionWrapper(Globales.ConnectionString))
                {
                    DbConnection c = t.Connection;
                    DbTransaction tran = t.Transaction;
                    // Passed by ref so GenerarComprobantePorPago can carry the counter from one
                    // payment to the next.
                    int indice = 0;

                    MovimientoCaja mc = DAMovimientos.Obtener(idMovimientoCaja);
                    Sucursal s = DASucursales.ObtenerSucursal(mc.IdSucursal, c);
                    Region r = DARegiones.ObtenerRegion(s.IdRegion, c);
                    // The tax rate comes from the region of the branch that owns the cash
                    // movement, and every receipt in the loop uses it.
                    decimal IVA = r.IVA;
                    foreach (Pago p in pagos)
                    {
                        // Payments with method 5 or 11 get no receipt. For the rest a receipt is
                        // built even when ENCURSO, but only non-ENCURSO ones are saved.
                        if (p.IdMetodoPago != 5 && p.IdMetodoPago != 11)
                        {
                            Comprobante cp = GenerarComprobantePorPago(mc, s, p, IVA, ref indice);
                            if (p.Status != StatusPago.ENCURSO)
                            {
                                if (cp != null)
                                {
                                    Conceptos conceptos;
                                    Concepto concepto = null;
                                    conceptos = cp.Conceptos;
                                    // Only the first concept is kept. It is saved after the
                                    // receipt so it can take the receipt's new Id.
                                    if (conceptos != null && conceptos.Count > 0) concepto = conceptos[0];
                                    cp.ModificadoPor = idempleado;
                                    // A failed save throws before t.Commit, so no receipt of this
                                    // loop is committed.
                                    if (!DAComprobantes.Guardar(cp, c, tran))
                                        throw new ZeionException(Resources.ComprobantePagoParcialNoGuardado);
                                    if (concepto != null)
                                    {
                                        concepto.IdComprobante = cp.Id;
                                        DAComprobantes.Guardar(concepto, c, tran);
                                    }

                                    // The payment is marked PAGADO and linked to its receipt under
                                    // the regular invoice's Serie and Folio, not the receipt's
                                    // own.
                                    if (cp != null)
                                        DAPagos.AsociarComprobanteParcialidad(p.Id, cp.Id, regular.Serie,
                                            regular.Folio, StatusComprobante.PAGADO, c, tran);
                                }
                            }
                        }
                    }
                    // The receipts of every payment are committed together, once.
                    t.Commit();
                }

            // This second transaction writes only when a method-5 payment exists. Otherwise it is
            // opened and disposed with no work.
            using (TransactionWrapper t = new TransactionWrapper(Globales.ConnectionString))
            {
                if (eUlt != null)
                {
                    Cliente c = new Cliente();
                    CesionCliente cc = new CesionCliente();
                    // The credit record of the sale supplies the client id and the Solicitud
                    // reference sent to the service.
                    cc = ObtenerCreditosrealPorVenta(idVenta, 0);
                    DbConnection cn = t.Connection;
                    DbTransaction tn = t.Transaction;
                    c = DAClientes.Obtener(cc.IdCliente, cn);
                    TorrevelFacturas.WebserviceCrediErp.InformacionFacturacion Ifix;
                    TorrevelFacturas.WebserviceCrediErp.AuthHeader auth;
                    ClientesCrediErp _clientecrediErp;
                    WSEvlatiaCrediErpSoapClient sClient; //Objeto cliente para el servicio
                    wsInformacionFacturacionRequest InfoSolicitud;
                    Ifix = new InformacionFacturacion();
                    auth = new AuthHeader();
                    auth.UsuarioNombre = Globales.CrediErpUsuario; //usuario
                    auth.UsuarioClave = "'" + Globales.CrediErpClave + "'"; //contraseña entre comillas '' para que tome la cadena y no error por usar --
                    _clientecrediErp = new ClientesCrediErp();
                    sClient = new WSEvlatiaCrediErpSoapClient();
                    InfoSolicitud = new wsInformacionFacturacionRequest();
                    InfoSolicitud.AuthHeader = new AuthHeader();
                    InfoSolicitud.Input = new InformacionFacturacion();
                    InfoSolicitud.AuthHeader.UsuarioClave = Globales.CrediErpClave; //contraseña
                    InfoSolicitud.AuthHeader.UsuarioNombre = Globales.CrediErpUsuario; //usuario
                    WSInfoFacturacion _nuevafactura = new WSInfoFacturacion();
                    // The request names the client by prospect id, the invoice by its folio as
                    // text plus serie, and the sale by the credit solicitud.
                    InfoSolicitud.Input.nIdProspecto = c.idprospecto;
                    InfoSolicitud.Input.sFolio = Convert.ToString(regular.Folio);
                    InfoSolicitud.Input.sSerie = regular.Serie;
                    InfoSolicitud.Input.sReferenciaEvlatia = cc.Solicitud;
                    _nuevafactura = sClient.wsInformacionFacturacion(InfoSolicitud.AuthHeader, InfoSolicitud.Input);
                    // Only a true Estatus stores status 1 for the sale. Otherwise the commit runs
                    // with nothing written, and an exception from the call skips the commit.
                    if (_nuevafactura.Estatus == true)
                    {
                        DACreditoRealClientes.GuardarEstatusWebservice(cc.IdVenta, 1, cn, tn);
                    }
                    t.Commit();
                }

            }
            // This is the same query as the early return, now run after generation.
            return ObtenerComprobantes(TipoComprobante.Ninguno, 0, idVenta, 0, 0, string.Empty,
                0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Ninguno, StatusComprobante.Ninguno, 0, 0);
        }

        public static void SustituirPagosPorUltracredito(uint idVenta, uint idMovimientoCaja)
        {
        }

        /// <summary>
        /// A non-zero folio matching a cancelled or emitted voucher throws. Folio 0 or no match
        /// goes straight to a transactional save.
        /// </summary>
        public static bool GuardarComprobante(uint idCliente, int regimenfiscal, Comprobante comprobante)
        {
            if (comprobante.Folio != 0)
            {
                Comprobante c = DAComprobantes.ObtenerPorFolio(comprobante.Tipo, comprobante.Serie, comprobante.Folio);
                if (c != null)
                {
                    if (c.Status == StatusComprobante.Cancelado)
                        throw new ZeionException(Resources.ComprobanteCanceladoNoEdicion);
                    if (c.Status == StatusComprobante.Emitido)
                        throw new ZeionException(Resources.ComprobanteEmitidoNoEdicion);
                }
            }
            return GuardarComprobanteValidado(idCliente, regimenfiscal, comprobante);
        }

        /// <summary>
        /// The permission check throws or yields an employee id, but the session employee later
        /// overwrites ModificadoPor. A blank serie takes the credit-note serie, and regimen fiscal
        /// 0 is passed.
        /// </summary>
        public static bool GuardarNotaCredito(uint idCliente, Comprobante comprobante)
        {
            comprobante.ModificadoPor = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_GENERAR_NOTAS_CREDITO);
            if (String.IsNullOrWhiteSpace(comprobante.Serie))
                comprobante.Serie = Globales.SerieNotasCredito;
            return GuardarComprobante(idCliente, 0, comprobante);
        }

        /// <summary>
        /// The caller's work runs in one transaction. Commit follows only a normal return, so an
        /// exception inside leaves all of it uncommitted.
        /// </summary>
        public static bool GuardarComprobanteValidado(uint idCliente, int regimenfiscal, Comprobante comprobante, Conceptos conceptos = null)
        {
            bool salida = false;

            using (TransactionWrapper t = new TransactionWrapper(Globales.ConnectionString))
            {
                salida = GuardarComprobanteValidado(regimenfiscal, t.Connection, t.Transaction, idCliente, comprobante,conceptos);
                t.Commit();
            }
            return salida;
        }

        /// <summary>
        /// Keeps the chosen razón social only if RFC and name both match, ignoring case. Otherwise
        /// a non-generic RFC reuses the first record with that RFC and may rename it, or a new
        /// record is made. The address is then stored, followed by the voucher and its concepts.
        /// The voucher's IdRazonSocial, IdDireccion and ModificadoPor are changed in place.
        /// </summary>
        protected static bool GuardarComprobanteValidado(int regimenfiscal, DbConnection conexion, DbTransaction transaccion, uint idCliente, Comprobante comprobante, Conceptos conceptos = null)
        {
            uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
            comprobante.ModificadoPor = idEmpleado;
            bool salida = false;
            bool generico = false;
            RazonSocial razonSocial = null; // Obtenemos la última razón social con el RFC y nombre deseados
            //* SE AGREGÓ EL CHECK DE QUE DEBE SER IDÉNTICO DONDE ANTES SÓLO BASTABA CON LA RAZÓN SOCIAL
            //*  Y SE CAMBIÓ EL CHECK DE RFC GENÉRICO, MULTIEMPRESA
            //*  MAS SIN EMBARGO, CASOS EDGE SIN ESTE BLINDAJE SE PODIAN TENER UNA RAZON SOCIAL CON EL RFC GENERICO QUE NO TOMABA LA QUE SE BUSCABA
            String nombreTemporal = comprobante.RazonSocial;
            //* SE BUSCA PRIMERO SI TIENE SELECCIONADA UNA RAZON SOCIAL EN COMPROBANTE FACTURACIÓN
            if (comprobante.IdRazonSocial != 0)
            {
                razonSocial = DARazonesSociales.Obtener(comprobante.IdRazonSocial, conexion);
                if (razonSocial != null)
                {
                    // Example: a record with RFC "ABC" and name "X" is kept for RFC "abc" and name
                    // "x". Name "Y" clears the choice, and the RFC search below runs instead.
                    if (String.Compare(razonSocial.RFC, comprobante.RFC, true) != 0)
                    {
                        comprobante.IdRazonSocial = 0;
                        razonSocial = null;
                    }
                    else if (String.Compare(razonSocial.Nombre, nombreTemporal, true) != 0)
                    {
                        comprobante.IdRazonSocial = 0;
                        razonSocial = null;
                    }
                }
                else
                    comprobante.IdRazonSocial = 0;
            }
            if (comprobante.IdRazonSocial < 1) // Si no estaban en comprobantefacturacion, se buscan en razonsocial arriba se valido que sea identica
            {
                // For a generic RFC no existing record is searched, so razonSocial stays null and
                // a new record is created below.
                generico = DARazonesSociales.EsGenerico(comprobante.RFC, conexion);
                if (!generico)
                {
                    RazonesSociales rss = DARazonesSociales.Obtener(comprobante.RFC, conexion);
                    if (rss.Count > 0)
                    {
                        razonSocial = rss[0];
                        // The record is saved with the voucher's name when its name differs, or
                        // when its Id is not 1 and its RFC differs. Case is ignored in both.
                        if (!((razonSocial.Id == 1) || String.Compare(razonSocial.RFC, comprobante.RFC, true) == 0) || String.Compare(razonSocial.Nombre, nombreTemporal, true) != 0)
                        {
                            razonSocial.Nombre = nombreTemporal;
                            razonSocial.ModificadoPor = idEmpleado;
                            if (!DARazonesSociales.Guardar(razonSocial, Convert.ToUInt32(regimenfiscal), conexion, transaccion))
                                throw new ZeionException(Resources.RazonSocialNoActualizada);
                        }
                    }
                }
            }
            if (razonSocial == null)
            {
                RazonSocial rs = new RazonSocial();
                rs.Id = 0;
                rs.RFC = comprobante.RFC;
                rs.Nombre = nombreTemporal;
                rs.ModificadoPor = idEmpleado;
                razonSocial = rs;
                if (!DARazonesSociales.Guardar(razonSocial, Convert.ToUInt32(regimenfiscal), conexion, transaccion))
                    throw new ZeionException(Resources.RazonSocialNoCreada);
                if (idCliente > 0 && idCliente != PUBLICO_GENERAL)
                    DAClientes.AsignarRazonSocial(idCliente, razonSocial.Id, conexion, transaccion);
            }
            comprobante.IdRazonSocial = razonSocial.Id;
            Lugar direccion = comprobante.Direccion;
            // Without an address id, the Lugar is required and saved, and its new Id is copied to
            // the voucher.
            if (comprobante.IdDireccion < 1)
            {
                if (direccion == null)
                    throw new ZeionException(Resources.FaltaDireccionComprobante);
                // Descripcion is captured and written back after the save, so AsignarDireccion
                // below gets the caller's value.
                String descripcion = direccion.Descripcion;
                direccion.ModificadoPor = idEmpleado;
                if (!DADirecciones.GuardarDireccion(direccion, conexion, transaccion))
                    throw new ZeionException(Resources.DireccionNoGuardada);
                direccion.Descripcion = descripcion;
                comprobante.IdDireccion = direccion.Id;
            }
            // Any supplied address is tied to the razón social, even when IdDireccion was already
            // set, except for razón social Id 1.
            if (direccion != null && comprobante.IdRazonSocial != 1)
                DARazonesSociales.AsignarDireccion(comprobante.IdRazonSocial, direccion.Id, direccion.Descripcion, conexion, transaccion);

            // Concepts are saved only after a successful voucher save, each under the voucher's
            // new Id.
            salida = DAComprobantes.Guardar(comprobante, conexion, transaccion);
            if (salida && conceptos != null)
            {
                foreach (Concepto c in conceptos)
                {
                    c.IdComprobante = comprobante.Id;
                    c.ModificadoPor = idEmpleado;
                    DAComprobantes.Guardar(c, conexion, transaccion);
                }
            }

            return salida;
        }

        public static DataSet Obtenerregimenesporid(int x)
        {
            return DADirecciones.Obtenerregimenesporid(x);
        }

        /// <summary>
        /// Checks permission first. An existing folio that is cancelled or emitted throws, PAGADO
        /// returns true with no change, and any other status is updated in place under its Id.
        /// </summary>
        public static bool ProcesarNotaCredito(uint idCliente, int regimenfiscal, Comprobante comprobante)
        {
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_GENERAR_NOTAS_CREDITO);
            Comprobante existente = DAComprobantes.ObtenerPorFolio(comprobante.Tipo, comprobante.Serie, comprobante.Folio);
            if (existente != null)
            {
                if (existente.Status == StatusComprobante.Cancelado)
                    throw new ZeionException(Resources.ComprobanteCanceladoNoEdicion);
                if (existente.Status == StatusComprobante.Emitido)
                    throw new ZeionException(Resources.ComprobanteEmitidoNoEdicion);
                if (existente.Status == StatusComprobante.PAGADO)
                    return true;
                comprobante.Id = existente.Id;
            }

            // Importe includes tax. Importe 116 at 0.16 gives Subtotal 100.00 and Impuesto 16.
            // Importe 100 gives Subtotal 86.21 and Impuesto 13.79, so the two always add back to
            // Importe.
            comprobante.Subtotal = Math.Round(comprobante.Importe / (1 + comprobante.PorcentajeImpuesto), 2);
            comprobante.Impuesto = comprobante.Importe - comprobante.Subtotal;
            bool salida = false;

            using (TransactionWrapper t = new TransactionWrapper(Globales.ConnectionString))
            {
                // Stored as PAGADO, so a later call with the same folio returns true at the check
                // above.
                comprobante.Status = StatusComprobante.PAGADO;
                salida = GuardarComprobanteValidado(regimenfiscal, t.Connection, t.Transaction, idCliente, comprobante);

                if (salida && comprobante.Status == StatusComprobante.PAGADO)
                {
                    // Opens a non-refundable active saldo a favor for the client for the full
                    // Importe, taking the note as its origin, in the same transaction as the note.
                    SaldoAFavor s = new SaldoAFavor();
                    s.Id = 0;
                    s.IdCliente = idCliente;
                    s.IdOrigen = comprobante.Id;
                    s.Origen = TipoOrigenSaldoAFavor.NOTA_DE_CREDITO_PROCESADA;
                    s.Devolver = Logical.No;
                    s.Importe = comprobante.Importe;
                    s.Saldo = comprobante.Importe;
                    s.Status = Status.Activo;
                    s.ModificadoPor = idEmpleado;
                    DASaldosAFavor.Guardar(s, t.Connection, t.Transaction);
                }
                t.Commit();
            }
            return salida;
        }
    }
}
