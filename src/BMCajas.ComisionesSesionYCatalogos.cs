using System;
using System.Data.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using Evlatia.Entities.Communication;
using Zeion;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Clase que contiene los métodos relacionados a las operaciones con Cajas
    /// </summary>
    public partial class BMCajas
    {

        /// <summary>
        /// Genera la venta y el comprobante de factura por los pagos de comisiones indicados.
        /// </summary>
        /// <param name="idMovimiento">Id del movimiento de caja</param>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <param name="fechaVenta">Fecha de la venta</param>
        /// <param name="fechaComprobante">Fecha del comprobante</param>
        /// <param name="comisiones">Pagos de comisiones a facturar</param>
        /// <returns>El comprobante generado</returns>
        public static Comprobante GenerarComprobantePorComisiones (uint idMovimiento, uint idSucursal, DateTime fechaVenta, DateTime fechaComprobante, Pagos comisiones)
        {
            // The permission check runs before any database access and returns the employee id.
            // That id is recorded as seller and as modifier on every record created below.
            uint idVendedor = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_FACTURAR_COMISIONES);

            // Running total of the commission payments being invoiced. It only grows inside the
            // check loop, so it stays zero when the collection is empty.
            decimal importe = 0;
            uint idVenta;
            Sucursal sucursal;
            Region region;
            string serie;

            using (var conexion = new ConnectionWrapper(Globales.ConnectionString))
            {
                DbConnection conn = conexion.Connection;

                #region Verificar que no se hayan facturado ya las pagos
                // Verificar las pagos no se hayan pagado
                foreach (var pago in comisiones)
                {
                    // A non-zero result is the id of an invoice that already covers this payment.
                    // The whole operation stops at the first such payment, so nothing is saved
                    // when any payment was invoiced before.
                    var idComprobanteFacturado = DAPagos.VerificarComisionFactudada(pago.Id, conn);
                    if (idComprobanteFacturado != 0)
                    {
                        var comprobanteFacturado = DAComprobantes.Obtener(idComprobanteFacturado, conn);
                        throw new ZeionException(Resources.ComisionFacturadaNoComprobante, pago.Id, comprobanteFacturado.Serie, comprobanteFacturado.Folio);
                    }
                    else
                    {
                        // Only payments that passed the check add to the total, and the loop
                        // throws on any failure, so the final sum always covers the whole
                        // collection.
                        importe += pago.Importe;
                    }
                }

                // Branch, region and series are read on this read-only connection and closed
                // before the transaction opens. The region supplies the tax rate, and the cash
                // register of the movement supplies the invoice series.
                sucursal = DASucursales.ObtenerSucursal(idSucursal, conn);
                region = DARegiones.ObtenerRegion(sucursal.IdRegion, conn);
                MovimientoCaja movimiento = DAMovimientos.Obtener(idMovimiento, conn);
                serie = DACajas.ObtenerSerie(movimiento.IdCaja, Evlatia.Entities.TipoComprobante.Factura, conn);
                #endregion
            }

            #region Calcular impuestos
            // CalcularImpuesto
            decimal porcentajeImpuesto = region.IVA;
            // The regional rate is treated as tax already included in the amount, so the tax is
            // pulled out of the gross total rather than added to it. Example: importe 116.00 with
            // IVA 0.16 gives 116 - 116/1.16 = 16.00, leaving a subtotal of 100.00. Rounding to two
            // places happens once here, and every entity below reuses this value, so sale, line,
            // invoice and concept stay consistent.
            decimal impuesto = Math.Round(importe - (importe / (1 + porcentajeImpuesto)), 2);
            #endregion

            #region Objetos de datos
            // Iniciar las entidades
            Venta venta = new Venta
            {
                Id = 0,
                Cobrada = Logical.Si,
                Descuento = 0,
                Enganche = 0,
                Facturada = Logical.Si,
                FechaVenta = fechaVenta,
                IdCliente = PUBLICO_GENERAL,
                IdDireccion = sucursal.IdDireccion,
                IdPolitica = Globales.PoliticaFacturacionComisiones,
                IdRazonSocial = 1,
                IdSucursal = idSucursal,
                IdVendedor = idVendedor,
                Importe = importe,
                Impuesto = impuesto,
                ModificadoPor = idVendedor,
                PorcentajeImpuesto = porcentajeImpuesto,
                Saldo = 0,
                Status = StatusVenta.Pagada,
                Subtotal = importe - impuesto,
                Tipo = TipoVenta.Financiamiento
            };

            // The sale has one line, quantity 1, whose unit price is the net amount. Quantity
            // times unit price plus tax therefore equals the gross total of the sale.
            DetalleVenta detalleVenta = new DetalleVenta
            {
                Cancelados = 0,
                Cantidad = 1,
                Descuento = 0,
                IdArticulo = Globales.ArticuloCobroComisiones,
                IdDescuento = 0,
                Importe = importe,
                Impuesto = impuesto,
                ModificadoPor = idVendedor,
                PrecioUnitario = importe - impuesto,
                OrigenPrecio = OrigenPrecio.Manual,
                PrecioPolitica = importe,
                Status = Status.Nuevo,
                Tipo = TipoArticulo.Electronico,
                TipoEngrega = TipoEntrega.Inmediata
            };

            // Comprobante
            Comprobante comprobante = new Comprobante
            {
                Fecha = fechaComprobante,
                Folio = 0,
                Serie = serie,
                IdDireccion = venta.IdDireccion,
                IdMovimiento = idMovimiento,
                IdRazonSocial = 1,
                Importe = importe,
                Impuesto = impuesto,
                Intereses = 0,
                ModificadoPor = idVendedor,
                Observaciones = string.Format("Correspondientes al día {0:dd/MM/yyyy}", fechaVenta),
                Origen = OrigenComprobante.Caja,
                PorcentajeImpuesto = porcentajeImpuesto,
                PorcentajeInteres = 0,
                PrimerPago = 0,
                Subtotal = importe - impuesto,
                Tipo = TipoComprobante.Factura
            };

            // Concepto
            Concepto concepto = new Concepto
            {
                Cantidad = 1,
                IdArticulo = detalleVenta.IdArticulo,
                ImporteTotal = importe,
                IVA = impuesto,
                ModificadoPor = idVendedor,
                OrigenPrecio = OrigenPrecio.Manual,
                Tipo = TipoArticulo.Electronico
            };
            #endregion

            // Sale, line, invoice, concept and commission links are written in one transaction. If
            // any step throws before Commit, none of them is kept.
            using (var conexion = new TransactionWrapper(Globales.ConnectionString))
            {
                DbConnection conn = conexion.Connection;
                DbTransaction trans = conexion.Transaction;

                #region Guardar la venta
                // Guardar la venta
                if (!DAVentas.GuardarVenta(venta, false, conn, trans))
                    throw new ZeionException(Resources.VentaNoGuardadaNoComprobanteComisiones);

                // The id is read after saving because GuardarVenta sets it on the entity. The
                // line, the invoice and the final step all depend on it.
                idVenta = venta.Id;

                detalleVenta.IdVenta = idVenta;
                DAVentas.GuardarDetalle(detalleVenta, conn, trans);

                // Processing may change the sale status. The sale is read back afterwards instead
                // of trusting the status that was set in memory.
                DAVentas.ProcesarVenta(idVenta, idVendedor, conn, trans);
                // This read passes only the connection, not the transaction.
                Venta ventaResult = DAVentas.ObtenerVenta(idVenta, false, conn);

                // Anything other than Pagada means processing held the sale back. The first
                // authorization description is shown when one exists, otherwise a generic message.
                // Throwing here discards the uncommitted sale.
                if (ventaResult.Status != StatusVenta.Pagada)
                {
                    Autorizaciones autorizaciones = DAAutorizaciones.ObtenerPorVenta(idVenta, conn);
                    if (autorizaciones.Count > 0)
                        throw new ZeionException(autorizaciones[0].Descripcion);

                    throw new ZeionException(Resources.VentaNoAutorizadaNoComprobanteComisiones);
                }
                #endregion

                comprobante.IdVenta = idVenta;

                // Guardar el comprobante
                if (!DAComprobantes.Guardar(comprobante, conn, trans))
                    throw new ZeionException(Resources.ComprobanteComisionesNoGuardado);

                // Like the sale, the invoice id is only known after saving. The concept and every
                // commission link refer to it.
                uint idComprobante = comprobante.Id;
                concepto.IdComprobante = idComprobante;
                DAComprobantes.Guardar(concepto, conn, trans);

                #region Guardar los pagos (comisiones) a facturar
                // Asociar las comisiones al comprobante
                foreach (Pago comision in comisiones)
                {
                    // Each commission payment is tied to the new invoice. This link is what the
                    // duplicate check at the start of a later call finds.
                    DAComprobantes.AsignarComision(idComprobante, comision.Id, idVendedor, conn, trans);
                }
                #endregion

                #region Finalizar el comprobante
                // This runs last, after the invoice and its commission links exist, and still
                // before Commit.
                DAVentas.FinalizarComisiones(idVenta, idVendedor, conn, trans);
                #endregion

                // Confirmar la transacción
                conexion.Commit();
                // The returned invoice carries the ids assigned while saving.
                return comprobante;
            }
        }

        /// <summary>
        /// Obtiene de BD un concepto mediante el Id especificado
        /// </summary>
        public static Concepto ObtenerConcepto(uint id)
        {
            return DAComprobantes.ObtenerConcepto(id);
        }
        ///<summary>Obtiene un concepto y actualiza la entidad con los datos obtenidos.</summary>       
        public static bool ObtenerConcepto(Concepto registro)
        {
            return DAComprobantes.ObtenerConcepto(registro);
        }
        /// <summary>
        /// Obtiene de BD un concepto mediante los parámetros .
        /// </summary>
        /// <param name="idComprobante">Id del comprobante del que se desea obtener el concepto</param>
        /// <param name="idArticulo">Id del artículo a buscar</param>
        public static Concepto ObtenerConceptoPorArticulo(uint idComprobante, uint idArticulo)
        {
            return DAComprobantes.ObtenerConceptoPorArticulo(idComprobante, idArticulo);
        }

        /// <summary>
        /// Obtener un concepto y actualizar la entidad con sus datos.
        /// </summary>
        /// <param name="registro"> concepto a actualizar</param>
        public static bool ObtenerConceptoPorArticulo(Concepto registro)
        {
            return DAComprobantes.ObtenerConceptoPorArticulo(registro);
        }

        /// <summary>
        /// Obtiene de BD los conceptos de un comprobante mediante el Id especificado
        /// </summary>
        /// <param name="idComprobante">Id del comprobante del que se desea obtener los conceptos</param>
        public static Conceptos ObtenerConceptos(uint idComprobante)
        {
            return DAComprobantes.ObtenerConceptos(idComprobante);
        }

        /// <summary>
        /// Guarda en BD los datos de una concepto, si el concepto ya existe (Id <> 0), solo actualiza los datos, sino, agrega un nuevo concepto
        /// </summary>
        /// <param name="registro">Registro a guardar en BD</param>
        public static bool GuardarConcepto(Concepto registro)
        {
            // The modifier is always overwritten with the employee in session, whatever the caller
            // put there.
            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAComprobantes.Guardar(registro);
        }

        /// <summary>
        /// Elimina un concepto de BD
        /// </summary>
        /// <param name="id">Id del concepto a eliminar</param>
        public static bool EliminarConcepto(uint id)
        {
            return DAComprobantes.EliminarConcepto(id);
        }

        /// <summary>
        /// Elimina un concepto de BD
        /// </summary>
        /// <param name="idComprobante">Id del comprobante</param>
        /// <param name="idArticulo">Id del artículo del concepto a eliminar</param>
        public static bool EliminarConcepto(uint idComprobante, uint idArticulo)
        {
            return DAComprobantes.EliminarConcepto(idComprobante, idArticulo);
        }

        /// <summary>
        /// Elimina todos los conceptos asociados a un comprobante
        /// </summary>
        /// <param name="idComprobante">Id del comprobante</param>
        public static bool EliminarConceptos(uint idComprobante)
        {
            return DAComprobantes.EliminarConceptos(idComprobante);
        }

        /// <summary>
        /// Obtiene la información de los pagos de un comprobante.
        /// </summary>
        /// <param name="idComprobante">Id del comprobante</param>
        public static ComprobantePagos ObtenerInfoPagos(uint idComprobante)
        {
            return DAComprobantes.ObtenerInfoPagos(idComprobante);
        }

        /// <summary>
        /// Cancela el timbre de un comprobante
        /// </summary>
        /// <param name="id">Id del comprobante a cancelar</param>
        public static bool CancelarTimbre(uint id)
        {
            uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();

            return DAComprobantes.CancelarTimbre(id, idEmpleado);
        }
        #region Sesión

        /// <summary>
        /// Obtiene la movimiento de caja abierta del usuario en sesión
        /// </summary>
        /// <returns> Datos de la sesion en BD</returns>
        public static MovimientoCaja ObtenerSesion(uint idSucursal)
        {
            // Only users who may open a cash register get their session. The id returned by the
            // permission check selects the open movement.
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ABRIR);
            return DAMovimientos.ObtenerSesion(idSucursal, idUsuario);
        }

        #endregion

        /// <summary>
        /// Obtener una movimiento de caja a partir de un id.
        /// </summary>
        /// <param name="id"> idMovimiento del movimiento a obtener.</param>
        public static MovimientoCaja ObtenerMovimiento(uint id)
        {
            return DAMovimientos.Obtener(id);
        }

        /// <summary>
        /// Obtiene los movimientos de caja que cumplan con los datos dados.
        /// </summary>
        /// <param name="fechaInicial">Fecha inicial</param>
        /// <param name="fechaFinal">Fecha final</param>
        /// <param name="idCaja">Id de la caja</param>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <param name="status">Status del movimiento</param>
        /// <param name="pagina">Página a obtener</param>
        /// <param name="registros">Número de registros por página</param>
        public static MovimientosCaja ObtenerMovimientos(DateTime fechaInicial, DateTime fechaFinal, uint idCaja, uint idSucursal, StatusCaja status = StatusCaja.Abierta, uint pagina = 0, uint registros = 0)
        {
            // The employee in session is always sent as a filter, next to the ids the caller
            // passes.
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAMovimientos.Obtener(fechaInicial, fechaFinal, idCaja, idSucursal, idUsuario, status, pagina, registros);
        }

        /// <summary>
        /// Validar todos los datos de un movimiento.
        /// </summary>
        /// <param name="idMovimientoCaja">Id del movimiento a validar</param>
        public static bool ValidarMovimiento(uint idMovimientoCaja)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAMovimientos.ValidarMovimiento(idMovimientoCaja, idUsuario);
        }

        /// <summary>
        /// Cierra la movimiento de una caja
        /// </summary>
        /// <param name="idMovimiento">Id de la movimiento a cerrar</param>
        /// <param name="idCaja">Id de la caja a cerrar</param>
        public static bool CerrarMovimiento(uint idMovimiento,uint idCaja)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAMovimientos.CerrarMovimiento(idMovimiento, idCaja, idUsuario);
        }
        

        #region PolizaSeguro
        ///<summary>Obtiene de BD una polizaSeguro mediante los parámetros dados.</summary>       
        public static PolizaSeguro ObtenerPolizaSeguro(uint id)
        {
            return DAPolizasSeguro.Obtener(id);
        }

        ///<summary>Obtiene una polizaSeguro y actualiza la entidad con los datos obtenidos.</summary>       
        public static bool ObtenerPolizaSeguro(PolizaSeguro registro)
        {
            return DAPolizasSeguro.Obtener(registro);
        }
        
        /// <summary>
        /// Obtiene de BD la poliza de seguro de una venta a crédito.
        /// </summary>
        public static PolizaSeguro ObtenerPolizaSeguroPorVenta(uint idVenta)
        {
            return DAPolizasSeguro.ObtenerPorVenta(idVenta);
        }

        ///<summary>Obtiene de BD las polizaSeguros mediante los parámetros dados.</summary>   
        public static PolizasSeguro ObtenerPolizasSeguro(uint idVenta, uint idFactura, string beneficiario, Status status = Status.Nuevo, uint pagina = 0, uint registros = 0)
        {
            return DAPolizasSeguro.Obtener(idVenta, idFactura, beneficiario, status, pagina, registros);
        }
        
        ///<summary>Guarda la información de la polizaSeguro en la BD</summary> 
        public static bool GuardarPolizaSeguro(PolizaSeguro registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            // A policy needs a sale that exists, is not cancelled, is paid and is invoiced. The
            // checks run in this order, so a cancelled sale reports cancellation, not the unpaid
            // status.
            Venta venta = BMVentas.ObtenerVenta(registro.IdVenta);
            if (venta == null)
                throw new ZeionException(Resources.VentaNoExiste);
            if (venta.Status == StatusVenta.Cancelada)
                throw new ZeionException(Resources.VentaCanceladaNoPolizaSeguro);
            if (venta.Status != StatusVenta.Pagada)
                throw new ZeionException(Resources.VentaNoAutorizadaNoPolizaSeguro);
            if (venta.Facturada == Logical.No)
                throw new ZeionException(Resources.VentaNoFacturadaNoPolizaSeguro);

            // The invoice comes from IdFactura on the record and must exist and not be cancelled.
            // Its date becomes the start of the coverage.
            Comprobante comprobante = DAComprobantes.Obtener(registro.IdFactura);
            if (comprobante == null)
                throw new ZeionException(Resources.FacturaNoExisteNoPolizaSeguro);
            if (comprobante.Status == StatusComprobante.Cancelado)
                throw new ZeionException(Resources.FacturaCanceladaNoPolizaSeguro);

            // Only a sale whose credit policy includes insurance may have a policy. The term of
            // that policy sets how long the coverage lasts.
            PoliticaCredito politica = DAPoliticasCredito.Obtener(venta.IdPolitica);
            if (politica.Seguro == Logical.No)
                throw new ZeionException(Resources.PoliticaNoPolizaSeguro);

            Plazo plazo = BMPoliticas.ObtenerPlazo(politica.IdPlazo);

            registro.FechaInicial = comprobante.Fecha;

            // The end date is the invoice date plus the term in its own units. Example: a 6-month
            // term from 31/01 ends on 31/07. AddMonths clamps to the last day of a month, so 1
            // month from 31/01 gives 28/02 or 29/02. A term type outside these four leaves
            // FechaFinal as the record already had it.
            switch (plazo.Tipo)
            {
            case TipoPlazo.Anio:
                // The duration is cast to int because AddYears and AddMonths take an int.
                registro.FechaFinal = comprobante.Fecha.AddYears((int)plazo.Duracion);
                break;
            case TipoPlazo.Dia:
                registro.FechaFinal = comprobante.Fecha.AddDays(plazo.Duracion);
                break;
            case TipoPlazo.Mes:
                registro.FechaFinal = comprobante.Fecha.AddMonths((int)plazo.Duracion);
                break;
            case TipoPlazo.Semana:
                // A week is counted as 7 days. Example: a term of 4 weeks adds 28 days.
                registro.FechaFinal = comprobante.Fecha.AddDays(plazo.Duracion * 7);
                break;
            }

            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAPolizasSeguro.Guardar(registro, conexion, transaccion);
        }

        /// <summary>
        /// Cancela la poliza de seguro de una venta a crédito.
        /// </summary>
        public static PolizaSeguro CancelarPolizaSeguro(uint id) 
        {
            return DAPolizasSeguro.Cancelar(id, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }
        #endregion

        #region Saldos a favor

        ///<summary>Obtiene de BD un saldo a favor mediante los parámetros dados.</summary>       
        public static SaldoAFavor ObtenerSaldoAFavor(uint id)
        {
            return DASaldosAFavor.Obtener(id);
        }

        ///<summary>Obtiene un saldo a favor y actualiza la entidad con los datos obtenidos.</summary>       
        public static bool ObtenerSaldoAFavor(SaldoAFavor registro)
        {
            return DASaldosAFavor.ObtenerPorId(registro);
        }

        ///<summary>Obtiene de BD los saldos a favor mediante los parámetros dados.</summary>   
        public static SaldosAFavor ObtenerSaldosAFavor(Status status = Status.Nuevo, uint pagina = 0, uint registros = 0)
        {
            return DASaldosAFavor.Obtener(status, pagina, registros);
        }

        /// <summary>
        /// Obtiene de BD los saldos a favor asociados a  un cliente.
        /// </summary>
        /// <param name="idCliente">Id del cliente.</param>
        public static SaldosAFavor ObtenerSaldosAFavorPorCliente(uint idCliente)
        {
            return DASaldosAFavor.ObtenerPorCliente(idCliente);
        }

        /// <summary>
        /// Obtiene de BD los saldos a favor de un cliente disponibles para devolución.
        /// </summary>
        /// <param name="idCliente">Id del cliente.</param>
        public static SaldosAFavor ObtenerSaldosAFavorParaDevolucion(uint idCliente)
        {
            return DASaldosAFavor.ObtenerParaDevolucion(idCliente);
        }
        
        ///<summary>Guarda la información del saldo a favor pasado en parámetros en la BD</summary> 
        public static bool GuardarSaldoAFavor(SaldoAFavor registro)
        {
            // The id is forced to zero, so this method only ever inserts a new balance and never
            // updates one passed in.
            registro.Id = 0;
            // The permission check throws before anything is saved, and its result is stored as
            // the modifier.
            registro.ModificadoPor = Privilegios.ValidarPermiso(Privilegios.PERMISO_AUDITORIA_GENERAR_SALDOAFAVOR);
            return DASaldosAFavor.Guardar(registro);
        }

        ///<summary>Cancela un saldo a favor.</summary> 
        public static bool CancelarSaldoAFavor(uint id) 
        {
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_AUDITORIA_GENERAR_SALDOAFAVOR);
            return DASaldosAFavor.Cancelar(id, idEmpleado);
        }

        /// <summary>
        /// Autoriza la devolución de un saldo a favor.
        /// </summary>
        public static bool AutorizarDevolucionSaldoFavor(uint id, decimal importe)
        {
            // Authorizing a refund needs the same permission as creating or cancelling a balance.
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_AUDITORIA_GENERAR_SALDOAFAVOR);
            return DASaldosAFavor.Autorizar(id, importe, idEmpleado);
        }

        /// <summary>
        /// Devuelve el saldo a favor a un cliente.
        /// </summary>
        /// <param name="idSaldo">Id del saldo a favor.</param> 
        /// <param name="idMovimiento">Movimiento en el que se registrará la devolución.</param> 
        public static bool DevolverSaldoAFavor(uint idSaldo, uint idMovimiento)
        {
            // Paying out the balance needs the apply-payments permission, and is recorded against
            // the given cash movement.
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            return DASaldosAFavor.Devolver(idSaldo, idMovimiento, idEmpleado);
        }
        #endregion

        #region Banco
        ///<summary>Obtiene un banco con los datos dados</summary>
        /// <param name="id">Id del banco</param>
        public static Banco ObtenerBanco(uint id)
        {
            return DABancos.Obtener(id);
        }

        ///<summary>Obtiene los bancos que cumplan con los datos dados</summary>
        /// <param name="status">Status del banco</param>
        /// <param name="pagina">Página a obtener</param>
        /// <param name="registros">Número de registros por página</param>
        public static Bancos ObtenerBancos(Status status = Status.Nuevo, uint pagina = 0, uint registros = 0)
        {
            return DABancos.Obtener(status, pagina, registros);
        }

        ///<summary>Guarda la información del banco pasada en parámetros en la BD</summary> 
        public static bool GuardarBanco(Banco registro)
        {
            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DABancos.Guardar(registro);
        }

        /// <summary>
        /// Cancela un banco
        /// </summary>
        /// <param name="id">Id del banco a cancelar</param>
        public static bool CancelarBanco(uint id)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            return DABancos.Cancelar(id, idUsuario);
        }

        /// <summary>
        /// Cancela varios Bancos
        /// </summary>
        /// <param name="ids">Bancos a cancelar</param>
        public static Bancos CancelarBancos(uint[] ids)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            // The list is sized for every id but only receives banks whose cancel call returned
            // true. A failed cancel is skipped without stopping the rest.
            Bancos registros = new Bancos(ids.Length);
            // All cancellations share one transaction and are committed together at the end.
            using (var conexion = new TransactionWrapper(Globales.ConnectionString))
            {
                //Abrir la base de datos;
                DbConnection conn = conexion.Connection;
                DbTransaction trans = conexion.Transaction;

                foreach (uint idBanco in ids)
                {
                    if (DABancos.Cancelar(idBanco, idUsuario, conn, trans))
                        registros.Add(DABancos.Obtener(idBanco, conn));
                }
                conexion.Commit();
            }

            return registros;
        }
        #endregion

        #region Cheque
        /// <summary>
        /// Obtiene un cheque por id
        /// </summary>
        /// <param name="id">Id del cheque</param>
        public static Cheque ObtenerCheque(uint id)
        {
            return DACheques.Obtener(id);
        }

        /// <summary>
        /// Obtiene los cheques por venta
        /// </summary>
        /// <param name="idVenta">Id de venta </param>
        public static Cheques ObtenerChequesPorVenta(uint idVenta)
        {
            return DACheques.ObtenerPorVenta(idVenta);
        }

        /// <summary>
        /// Obtiene los cheques por proveedor
        /// </summary>
        /// <param name="idVenta">Id de venta </param>
        public static Cheques ObtenerChequesPorproveedor(uint idVenta)
        {
            return DACheques.ObtenerPorproveedor(idVenta);
        }

        /// <summary>
        /// Obtiene los cheques que cumplan con los datos dados
        /// </summary>
        /// <param name="idPago">Id de pago </param>
        /// <param name="idBanco">Id de banco </param>
        /// <param name="fechaFinal">Fecha Final </param>
        /// <param name="fechaInicial">Fecha Inicial </param>
        /// <param name="status">Status</param>
        /// <param name="pagina">Página a obtener</param>
        /// <param name="registros">Número de registros por página</param>
        public static Cheques ObtenerCheques(uint idPago, uint idBanco, DateTime fechaInicial, DateTime fechaFinal, Status status = Status.Nuevo, uint pagina = 0, uint registros = 0)
        {
            return DACheques.Obtener(idPago, idBanco, fechaInicial, fechaFinal, status, pagina, registros);
        }

        /// <summary>
        /// Guarda la información del cheque pasada en parámetros en la BD
        /// </summary>
        /// <param name="registro">Registro a Guardar</param>
        public static bool GuardarCheque(Cheque registro)
        {
            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DACheques.Guardar(registro);
        }

        /// <summary>
        /// Elimina un cheque de la BD
        /// </summary>
        /// <param name="id">Id del cheque a eliminar</param>
        public static bool EliminarCheque(uint id)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            return DACheques.Eliminar(id, idUsuario);
        }
        #endregion

        #region Contrarecibo

        ///<summary>Obtiene de BD un contrarecibo mediante los parámetros dados.</summary> 
        /// <param name="id">Id del contrarecibo</param>      
        public static Contrarecibo ObtenerContrarecibo(uint id)
        {
            return DAContrarecibos.Obtener(id);
        }

        ///<summary>Obtiene de BD los contrarecibos mediante los parámetros dados.</summary> 
        /// <param name="fechaInicial">Fecha inicial</param>  
        /// <param name="fechaFinal">Fecha Final</param>  
        /// <param name="tipo">Tipo de contrarecibo</param>  
        /// <param name="status">Status del contrarecibo</param>  
        /// <param name="pagina">Página a obtener</param>
        /// <param name="registros">Número de registros por página</param>
        public static Contrarecibos ObtenerContrarecibos(DateTime fechaInicial, DateTime fechaFinal, TipoContrarecibo tipo, Status status = Status.Nuevo, uint pagina = 0, uint registros = 0)
        {
            return DAContrarecibos.Obtener(fechaInicial, fechaFinal, tipo, status, pagina, registros);
        }
        
        ///<summary>Guarda la información del contrarecibo pasada en parámetros en la BD</summary> 
        /// <param name="registro">Registro a guardar</param> 
        public static bool GuardarContrarecibo(Contrarecibo registro)
        {
            // The permission is checked before any payment is read. The returned user id is stored
            // as the modifier of the receipt and of every payment link.
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CONTRARECIBO_ULTRACREDITOS);

            decimal importeTotal = 0;
            uint idContrarecibo;
            Pagos pagos = registro.Pagos;

            #region Verificar que los pagos no estén ya en un contrarecibo
            // Verificar que los pagos no estén ya en un contrarecibo
            using (var conexion = new ConnectionWrapper(Globales.ConnectionString))
            {
                DbConnection conn = conexion.Connection;

                foreach (var pago in pagos)
                {
                    // A non-zero result is a receipt that already contains this payment. The first
                    // duplicate stops the operation before anything is written.
                    idContrarecibo = DAPagos.VerificarPagoEnContrarecibo(pago.Id, conn);
                    if (idContrarecibo != 0)
                    {
                        Contrarecibo contraRecibo = DAContrarecibos.Obtener(idContrarecibo, conn);
                        throw new ZeionException(Resources.PagoEnContrareciboNoContrarecibo, pago.Id, contraRecibo.Id, contraRecibo.Fecha);
                    }
                    else
                    {
                        // The receipt amount is always the sum of its payments. Whatever Importe
                        // the caller set is replaced below.
                        importeTotal += pago.Importe;
                    }
                }
            }
            #endregion

            #region Preparar el contrarecibo
            // Id, amount, status and modifier are forced, so every receipt starts as a new record
            // with the computed total.
            registro.Id= 0;
            registro.Importe= importeTotal;
            registro.Status = Status.Nuevo;
            registro.ModificadoPor = idUsuario;
            #endregion

            // The receipt and its payment links are saved together. A failure before Commit leaves
            // neither.
            using (var conexion = new TransactionWrapper(Globales.ConnectionString))
            {
                DbConnection conn = conexion.Connection;
                DbTransaction trans = conexion.Transaction;

                #region Guardar el contrarecibo
                // Guardar el contrarecibo
                if (!DAContrarecibos.Guardar(registro, conn, trans))
                    throw new ZeionException(Resources.ContrareciboNoGuardado);

                // The id is only known after saving, and every payment link needs it.
                idContrarecibo = registro.Id;
                #endregion

                #region Guardar los pagos del contrarecibo
                // Aplicar los pagos del contrarecibo
                foreach (var pago in pagos)
                {
                    DAContrarecibos.AplicarPago(idContrarecibo, pago.Id, idUsuario, conn, trans);
                }
                #endregion

                // Confirmar todos los cambios
                conexion.Commit();
            }

            // The method only returns true. Any failure comes out as an exception.
            return true;
        }

        /// <summary>
        /// Cancela un contrarecibo
        /// </summary>
        /// <param name="id">Id del contrarecibo</param> 
        public static bool CancelarContrarecibo(uint id)
        {
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CONTRARECIBO_ULTRACREDITOS);
            return DAContrarecibos.Cancelar(id, idUsuario);
        }
        #endregion
    }
}
