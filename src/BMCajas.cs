using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using System;
using System.Data;
using System.Linq;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Capa de lógica de negocio para la caja
    /// </summary>
    /// <seealso cref="Evlatia.Entities.MetodoPago" />
    /// <seealso cref="Evlatia.Entities.Pago" />
    public partial class BMCajas
    {
        /// <summary>
        /// Clave de cliente "general" para cobro en caja
        /// </summary>
        public const uint PUBLICO_GENERAL = 1;

        #region Métodos de pago

        /// <summary>
        /// Obtener un método de pago
        /// </summary>
        /// <param name="id">Identificador</param>
        /// <returns>Entidad obtenida</returns>
        public static MetodoPago ObtenerMetodoPago(uint id)
        {
            return DAMetodosPago.Obtener(id);
        }

        /// <summary>
        /// Obtener un método de pago
        /// </summary>
        /// <param name="registro">Registro a llenar con los datos obtenidos de la base</param>
        /// <returns>Éxito de la operación</returns>
        public static bool ObtenerMetodoPago(MetodoPago registro)
        {
            return DAMetodosPago.ObtenerPorId(registro);
        }

        /// <summary>
        /// Obtener todos los métodos de pago
        /// </summary>
        /// <param name="status">Status</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenida</returns>
        public static MetodosPago ObtenerMetodosPago(
            Status status = Status.Activo,
            uint pagina = 0,
            uint registros = 0)
        {
            return DAMetodosPago.Obtener(status, pagina, registros);
        }

        /// <summary>
        /// Obtener métodos de pago
        /// </summary>
        /// <param name="request">Datos de búsqueda</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenida</returns>
        public static MetodosPago ObtenerMetodosPago(
            MetodoPago request,
            uint pagina = 0,
            uint registros = 0)
        {
            return DAMetodosPago.Obtener(request, pagina, registros);
        }

        /// <summary>
        /// Obtenr los métodos de pago asociados a una forma de crédito
        /// </summary>
        /// <param name="idFormaCredito">Identificador de la forma de crédito</param>
        /// <param name="status">Status</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Consulta ejecutada</returns>
        public static MetodosPago ObtenerMetodosPagoPorFormaCredito(
         uint idFormaCredito,
         Status status = Status.Activo,
         uint pagina = 0,
         uint registros = 0)
        {
            return DAMetodosPago.ObtenerPorFormaCredito(idFormaCredito, status, pagina, registros);
        }

        /// <summary>
        /// Guardar (Insertar o Actualizar)
        /// </summary>
        /// <param name="registro">Registro Entidad</param>
        /// <returns>Éxito de la operación</returns>
        public static bool GuardarMetodoPago(MetodoPago registro)
        {
            // The modifier is always overwritten with the employee in session, replacing whatever
            // value the caller set.
            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DAMetodosPago.Guardar(registro);
        }

        /// <summary>
        /// Cancelar un método de pago
        /// </summary>
        /// <param name="id">Identificador Id</param>
        /// <returns>Metodo de pago cancelado</returns>
        public static MetodoPago CancelarMetodoPago(uint id)
        {
            // The cancellation is attributed to the employee in session.
            return DAMetodosPago.Cancelar(id, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

        /// <summary>
        /// Cancelar métodos de pago
        /// </summary>
        /// <param name="ids">Arreglo de identificadores a cancelar</param>
        /// <returns>Métodos de pago cancelados</returns>
        public static MetodosPago CancelarMetodosPago(uint[] ids)
        {
            uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
            MetodosPago canceladas = new MetodosPago(ids.Length);
            // All cancellations share one transaction, so they are committed together.
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString))
            {
                foreach (uint id in ids)
                {
                    MetodoPago cancelado = DAMetodosPago.Cancelar(id, idEmpleado, wrapper.Connection, wrapper.Transaction);
                    // Ids that yield no cancelled record are skipped, so the result can hold fewer
                    // items than ids.
                    if (cancelado != null) canceladas.Add(cancelado);
                }
                wrapper.Commit();
            }
            return canceladas;
        }

        #endregion

        #region Cajas

        /// <summary>
        /// Obtener información de una caja
        /// </summary>
        /// <param name="id">Identificador</param>
        /// <returns>Entidad con la información de la caja buscada</returns>
        public static Caja ObtenerCaja(uint id)
        {
            return DACajas.Obtener(id);
        }

        /// <summary>
        /// Obtener información de una caja
        /// </summary>
        /// <param name="registro">Registro a llenar con los datos obtenidos de la base</param>
        /// <returns>Éxito de la operación</returns>
        public static bool ObtenerCaja(Caja registro)
        {
            return DACajas.ObtenerPorId(registro);
        }

        /// <summary>
        /// Obtener todas las cajas de una sucursal con serie dada
        /// </summary>
        /// <param name="idSucursal">Identificador de la sucursal</param>
        /// <param name="serie">Serie de la caja</param>
        /// <param name="status">Status</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenida</returns>
        public static Cajas ObtenerCajas(
            uint idSucursal,
            string serie,
            Status status = Status.Activo,
            uint pagina = 0,
            uint registros = 0)
        {
            return DACajas.Obtener(idSucursal, serie, status, pagina, registros);
        }

        /// <summary>
        /// Obtener cajas
        /// </summary>
        /// <param name="request">Datos de búsqueda</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenida</returns>
        public static Cajas ObtenerCajas(
            Caja request,
            uint pagina = 0,
            uint registros = 0)
        {
            return DACajas.Obtener(request, pagina, registros);
        }

        /// <summary>
        /// Guardar (Insertar o Actualizar)
        /// </summary>
        /// <param name="registro">Registro Entidad</param>
        /// <returns>Éxito de la operación</returns>
        public static bool GuardarCaja(Caja registro)
        {
            // The modifier is always overwritten with the employee in session, replacing whatever
            // value the caller set.
            registro.ModificadoPor = BMPersonal.ObtenerIdEmpleadoEnSesion();
            return DACajas.Guardar(registro);
        }

        /// <summary>
        /// Cancelar una caja
        /// </summary>
        /// <param name="id">Identificador Id</param>
        /// <returns>Caja cancelada</returns>
        public static Caja CancelarCaja(uint id)
        {
            // The cancellation is attributed to the employee in session.
            return DACajas.Cancelar(id, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

        /// <summary>
        /// Cancelar cajas
        /// </summary>
        /// <param name="ids">Arreglo de identificadores a cancelar</param>
        /// <returns>Cajas canceladas</returns>
        public static Cajas CancelarCajas(uint[] ids)
        {
            uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();
            Cajas canceladas = new Cajas(ids.Length);
            // All cash registers are cancelled in one transaction. Ids that return nothing are
            // left out of the result.
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString))
            {
                foreach (uint id in ids)
                {
                    Caja cancelada = DACajas.Cancelar(id, idEmpleado, wrapper.Connection, wrapper.Transaction);
                    if (cancelada != null) canceladas.Add(cancelada);
                }
                wrapper.Commit();
            }
            return canceladas;
        }

        /// <summary>
        /// Obtener la serie de una caja
        /// </summary>
        /// <param name="idCaja">Identificador de la caja</param>
        /// <param name="tipo">Tipo de comprobante a obtener serie</param>
        /// <returns>Serie de la caja</returns>
        public static string ObtenerSerie(uint idCaja, TipoComprobante tipo)
        {
            return DACajas.ObtenerSerie(idCaja, tipo);
        }

        #endregion

        #region Pagos

        /// <summary>
        /// Obtener un pago
        /// </summary>
        /// <param name="id">Identificador</param>
        /// <returns>Entidad del pago encontrado</returns>
        public static Pago ObtenerPago(uint id)
        {
            return DAPagos.Obtener(id);
        }

        /// <summary>
        /// Obtener pago
        /// </summary>
        /// <param name="registro">Registro a llenar con los datos obtenidos de la base</param>
        /// <returns>Éxito de la operación</returns>
        public static bool ObtenerPago(Pago registro)
        {
            return DAPagos.ObtenerPorId(registro);
        }

        /// <summary>
        /// Obtener todos los pagos
        /// </summary>
        /// <param name="status">Status</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenido</returns>
        public static Pagos ObtenerPagos(
            Status status = Status.Activo,
            uint pagina = 0,
            uint registros = 0)
        {
            return DAPagos.Obtener(status, pagina, registros);
        }

        /// <summary>
        /// Obtener todos los pagos
        /// </summary>
        /// <param name="request">Datos de búsqueda</param>
        /// <param name="pagina">Página para paginado (opcional)</param>
        /// <param name="registros">Registros en la página (opcional)</param>
        /// <returns>Colección obtenida</returns>
        public static Pagos ObtenerPagos(
            Pago request,
            uint pagina = 0,
            uint registros = 0)
        {
            return DAPagos.Obtener(request, pagina, registros);
        }

        /// <summary>
        /// Obtener todos los pagos de una venta
        /// </summary>
        /// <param name="idVenta">Identificador de la venta</param>
        /// <returns>Colección obtenida</returns>
        public static Pagos ObtenerPagosPorVenta(uint idVenta)
        {
            return DAPagos.ObtenerPorVenta(idVenta);
        }

        /// <summary>
        /// Obtener todos los pagos de Ultracrédito para la generación de contrarecibos
        /// </summary>
        /// <param name="fecha">Fecha en que se desea recabar los documentos de crédito para el contrarecibo</param>
        /// <returns>Colección obtenida</returns>
        static public Pagos ObtenerPagosParaContrareciboTaltavel(DateTime fecha)
        {
            return DAPagos.ObtenerParaContrareciboUltrahogar(fecha);
        }

        /// <summary>
        /// Obtener los pagos por cobrar de una orden de transporte
        /// </summary>
        /// <param name="idOrden">Identificador de la orden</param>
        public static Pagos ObtenerPagosPorCobrarParaOrdenTransporte(uint idOrden)
        {
            return DAPagos.ObtenerPorCobrarParaOrdenTransporte(idOrden);
        }

        /// <summary>
        /// Obtener una nuevo crédito cliente por su solicitud.
        /// </summary>
        /// <param name="solicitud">Solicitud</param>
        /// <returns>Crédito Cliente</returns>
        public static Ordennuevocredito Obtenerordennuevocredito(string solicitud)
        {
            return DAPagos.Obtenerordennuevocredito(solicitud);
        }

        /// <summary>
        /// Obtener una nuevo crédito cliente por su id.
        /// </summary>
        /// <param name="idcliente">Id Cliente</param>
        /// <returns>Crédito Cliente</returns>
        public static Ordennuevocredito Obtenerordennuevocreditoporcliente(uint idcliente)
        {
            return DAPagos.Obtenerordennuevocreditoporcliente(idcliente);
        }

        /// <summary>
        /// Obtener comisiones sin facturar
        /// </summary>
        /// <param name="idSucursal">Sucursal</param>
        /// <returns>Pagos con comisiones por facturar</returns>
        public static Pagos ObtenerComisionesSinFacturar(uint idSucursal)
        {
            return DAPagos.ObtenerComisionesSinFacturar(idSucursal);
        }

        /// <summary>
        /// Obtener comisiones de un comprobante
        /// </summary>
        /// <param name="idComprobante">Identificador del comprobante</param>
        public static Pagos ObtenerComisionesPorComprobante(uint idComprobante)
        {
            return DAPagos.ObtenerComisionesPorComprobante(idComprobante);
        }

        /// <summary>
        /// Obtenercorteportiposdepagos
        /// </summary>
        public static DataSet ObtenerCorteportiposdepagos(
            int idsucursal,
            DateTime fecha)
        {
            return DAPagos.ObtenerCorteportiposdepagos(idsucursal, fecha);
        }

        /// <summary>
        /// Obtenervisualizarpoliza
        /// </summary>
        public static DataSet Obtenervisualizarpoliza(
            int idsucursal,
            DateTime fecha,
            int xgenera)
        {
            var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);

            return DAPagos.Obtenervisualizarpoliza(
                idsucursal,
                fecha,
                xgenera);
        }

        /// <summary>
        /// Obtenercanceladosracimo
        /// </summary>
        public static DataSet Obtenercanceladosracimo()
        {
            var ds = DAPagos.Obtenercanceladosracimo();
            var tabla = ds.Tables[0];
            foreach (DataRow r in tabla.Rows)
            {
                // Each row is queried individually and its status is stored before the list is
                // read again.
                timbrecancelado sal = ApalachesFacturas.generacionfactura.clscfd.CANCELARTIMBREconsulta(r["Foliohacienda"].ToString(), r["Rfc"].ToString(), r["IMPORTEHACIENDA"].ToString());
                DAPagos.comprobantes_ActualizarSatestatus(sal.codigo, r["Foliohacienda"].ToString());
            }

            // The list is read a second time so that the returned rows show the statuses just
            // written, not those of the first read.
            return DAPagos.Obtenercanceladosracimo();
        }

        /// <summary>
        /// Obtenerdetallepormetodopago
        /// </summary>
        public static DataSet Obtenerdetallepormetodopago(
            int idsucursal,
            DateTime fecha,
            int idmetodopago)
        {
            return DAPagos.Obtenerdetallepormetodopago(
                idsucursal,
                fecha,
                idmetodopago);
        }

        /// <summary>
        /// Obtenerfichasporcorte
        /// </summary>
        public static DataSet Obtenerfichasporcorte(
            int idsucursal,
            DateTime fecha)
        {
            return DAPagos.Obtenerfichasporcorte(
                idsucursal,
                fecha);
        }

        /// <summary>
        /// Obtenervauchersporcorte
        /// </summary>
        public static DataSet Obtenervauchersporcorte(
            int idsucursal,
            DateTime fecha)
        {
            return DAPagos.Obtenervauchersporcorte(
                idsucursal,
                fecha);
        }

        /// <summary>
        /// Realizarcorte
        /// </summary>
        public static DataSet Realizarcorte(
            int idsucursal,
            DateTime fecha)
        {
            // The employee id from the permission check goes to the data layer together with the
            // branch and date of the cut.
            var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_Realizarcorte);

            return DAPagos.Realizarcorte(
                idsucursal,
                fecha,
                permiso);
        }

        /// <summary>
        /// Autorizarcorte
        /// </summary>
        public static DataSet Autorizarcorte(
            int idsucursal,
            DateTime fecha)
        {
            var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);

            return DAPagos.Autorizarcorte(
                idsucursal,
                fecha,
                permiso);
        }

        /// <summary>
        /// consultarRealizarcorte
        /// </summary>
        public static DataSet consultarRealizarcorte(
            int idsucursal,
            DateTime fecha)
        {
            var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            return DAPagos.consultarRealizarcorte(
                idsucursal,
                fecha,
                permiso);
        }

        /// <summary>
        /// consultarAutorizarcorte
        /// </summary>
        public static DataSet consultarAutorizarcorte(
            int idsucursal,
            DateTime fecha)
        {
            var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            return DAPagos.consultarAutorizarcorte(
                idsucursal,
                fecha,
                permiso);
        }

        /// <summary>
        /// Obtener todos los pagos de Ultracrédito que no han sido incluidos en ningún contrarecibo
        /// </summary>
        /// <returns>Colección obtenida</returns>
        static public Pagos ObtenerUltracreditosSinContrarecibo()
        {
            return DAPagos.ObtenerUltracreditosSinContrarecibo();
        }

        /// <summary>
        /// Obtener los pagos incluidos en un contrarecibo
        /// </summary>
        /// <param name="idContrarecibo">Contrarecibo</param>
        /// <returns>Pagos del contrarecibo</returns>
        static public PagosEx ObtenerPagosPorContrarecibo(uint idContrarecibo)
        {
            return DAPagos.ObtenerPagosPorContrarecibo(idContrarecibo);
        }

        /// <summary>
        /// Generar los pagos de una venta
        /// </summary>
        /// <param name="idVenta">Identificador de la venta</param>
        public static Pagos GenerarPagos(uint idVenta)
        {
            // The generated payments are attributed to the employee in session.
            return DAPagos.Generar(idVenta, BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

        /// <summary>
        /// Aplicar pago
        /// </summary>
        /// <param name="idMovimiento">Identificador del movimiento de salida de caja</param>
        /// <param name="idPago">Identificador del pago</param>
        /// <param name="idMetodoPago">Método de pago</param>
        /// <param name="idSaldo">Identificador del saldo a favor (opcional)</param>
        /// <param name="importe">Importe</param>
        /// <param name="cheque">Información del cheque (opcional)</param>
        /// <returns>Pago después de aplicación</returns>
        public static Pago AplicarPago(uint idMovimiento, uint idPago, uint idMetodoPago, uint idSaldo, decimal importe, Cheque cheque)
        {
            // The employee id returned by the permission check is the one recorded as the modifier
            // of the payment, the balance and the cheque.
            uint idEmpleado = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            Pago pago;
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString))
            {
                var connection = wrapper.Connection;
                var transaction = wrapper.Transaction;
                //Validaciones
                pago = DAPagos.Obtener(idPago, connection);
                if (pago == null) throw new ZeionException(Resources.PagoNoLocalizado);
                // An already applied payment is returned as it is, before anything is written, so
                // repeating the call for the same payment has no further effect and never reaches
                // Commit.
                if (pago.Status == StatusPago.Aplicado) return pago;//Si ya se aplicó el pago
                if (pago.Status == StatusPago.Cancelado) throw new ZeionException(Resources.PagoCancelado);//No se puede aplicar un pago cancelado
                Venta venta = DAVentas.ObtenerVenta(pago.IdVenta, false, connection);
                // A payment can be applied only when its sale is authorized. A cancelled payment
                // is rejected before this point.
                if (venta.Status != StatusVenta.Autorizada) throw new ZeionException(Resources.VentaNoAutorizadaNoPago);
                //Se obtienen los pagos generados de la misma venta
                var pagos = DAPagos.ObtenerPorVenta(pago.IdVenta).FindAll(p => p.Status == StatusPago.Generado);

                //Se obtiene la forma de crédito
                var fc = DAFormasCredito.ObtenerPorVenta(venta.Id);

                //Si es de contado y el metodo es cortesia
                bool esCortesia = fc.Id == 3 &&
                    pago.IdMetodoPago == 1;

                //Se actualiza el método de pago
                pago.IdMetodoPago = idMetodoPago;

                //Se obtiene el método de pago
                var metodo = DAMetodosPago.Obtener(idMetodoPago, connection);
                // The new method is looked up after the payment's method id has already been
                // overwritten in memory. A missing method aborts before anything is written.
                if (metodo == null) throw new ZeionException(Resources.MetodoPagoNoExiste);

                //Se obtiene el método de pago y si se requiere el saldo
                SaldoAFavor saldo = null;
                if (idSaldo != 0)
                {
                    // If a balance id is sent with a payment method that does not allow balances,
                    // the id is cleared. The payment then goes through with the full importe and
                    // no balance is touched.
                    if (metodo.AplicaSaldo == Logical.Si)
                    {
                        //Se obtiene el saldo a favor y no está cancelado
                        saldo = DASaldosAFavor.Obtener(idSaldo, connection);
                        if (saldo == null) throw new ZeionException(Resources.SaldoAFavorNoExiste);
                        if (saldo.Status == Status.Cancelado) throw new ZeionException(Resources.SaldoAFavorNoDisponible);
                        // A balance below one cent counts as used up. The importe is then capped
                        // at the available balance: a balance of 150.00 against an importe of
                        // 200.00 applies only 150.00.
                        if (saldo.Saldo < 0.01m) throw new ZeionException(Resources.SaldoAFavorNoSaldoDisponible);
                        //Importe máximo a aplicar
                        if (saldo.Saldo < importe) importe = saldo.Saldo;
                    }
                    else
                    {
                        //Si se mandó un saldo pero el método de pago no aplica al mismo, se deja en cero
                        idSaldo = 0;
                    }
                }

                //Si el método de pago es cheque
                if (metodo.EsCheque == Logical.Si &&//Si el método del pago es cheque
                  //Y la forma de crédito no es de contado ni bancaria parcialidades
                  fc.Nombre != "CONTADO" && fc.Nombre != "BANCARIA PARC." ||
                  //O si ya hay pagos generados en la venta
                  (pagos.Count > 0 && metodo.EsCheque == Logical.Si) ||
                  //O HAY OTRO METODO DE PAGO MANEJADO POR CHEQUES
                  (metodo.Clave == "04" || metodo.Clave == "28" || metodo.Clave == "02" || metodo.Clave == "03"))
                {
                    //Se valida que no sea de los métodos a los que no debemos obligar para la informacion del cheque
                    if (metodo.Clave == "28" || metodo.Clave == "04" || metodo.Clave == "02" ||
                         metodo.Clave == "03")
                    { }
                    else
                    {
                        //Se agrega la validación del banco emisor y el número de cheque
                        if (cheque == null || cheque.IdBanco < 1 || string.IsNullOrWhiteSpace(cheque.Folio))
                            throw new ZeionException(Resources.FaltaInfoChequePagoNoAplicado);
                    }
                    // The cheque is linked and saved only when the cheque condition above holds.
                    // For the methods whose cheque data is not forced, a cheque is saved only if
                    // one was supplied. For every other cheque case, a bank and a non-blank folio
                    // are required, or the payment is rejected. The cheque is saved in the same
                    // transaction as the payment.
                    if (cheque != null)
                    {
                        //Se agrega el pago al cheque
                        cheque.IdPago = idPago;
                        // The cheque is stamped with the employee returned by the permission
                        // check, so it matches the employee recorded on the payment.
                        cheque.ModificadoPor = idEmpleado;
                        //Se guarda el cheque
                        if (!DACheques.Guardar(cheque, connection, transaction))
                            throw new ZeionException(Resources.ChequeNoGuardadoNoAplicarPago);
                    }
                }

                //Se agrega el pago a la colección
                Pagos lp = new Pagos();
                // The collection holds only this payment, so the loop body runs exactly once.
                lp.Add(pago);

                //Se itera la colección de pagos
                foreach (Pago p in lp)
                {
                    // The payment is applied with the id, method and possibly capped importe
                    // worked out above, not with the values on the loaded entity.
                    Pago app = DAPagos.Aplicar(idMovimiento, idPago, idMetodoPago, importe, idEmpleado,
                        idSaldo, connection, transaction);
                    // When idSaldo is still non-zero here, the method allowed a credit balance and
                    // saldo was loaded and checked above. Whenever the method does not allow one,
                    // idSaldo was reset to zero, so saldo is never read while it is null.
                    if (app != null && idSaldo != 0)
                    {
                        // If the balance cannot be consumed, the exception aborts before Commit,
                        // so the payment and any cheque are not committed either.
                        if (!DASaldosAFavor.Aplicar(idSaldo, app.Id, idEmpleado, connection, transaction))
                            throw new ZeionException(Resources.SaldoAFavorNoAplicado);

                        //Si el pago es de devolución y el saldo es del mismo documento, quiere decir que
                        //se canjeará por la nota de crédito, y por lo tanto sustituiremos el comprobante
                        if (app.Tipo == TipoPago.Devolucion && saldo.Origen == TipoOrigenSaldoAFavor.NotaDeCredito)
                        {
                            //Se obtiene el comprobante original
                            var original = DAComprobantes.Obtener(TipoComprobante.Factura, 0, saldo.IdOrigen, 0, 0, "0", 0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Venta, 0, 0, 0, connection);
                            // Only the first matching invoice of the balance's origin is replaced
                            // when a return payment is settled with a credit note balance.
                            if (original != null && original.Count() > 0)
                            {
                                var c = original?[0];
                                if (c != null) DAComprobantes.AsociarPorSustitucion(0, c.Id, idEmpleado, connection, transaction);
                            }
                        }
                    }
                    // The result of the application replaces the loaded payment. If the
                    // application returned null, null is what the caller receives.
                    pago = app;
                }
                // Commit is reached only when no validation or write above threw.
                wrapper.Commit();
            }
            return pago;
        }

        #endregion

        /// <summary>
        /// Obtenercuentascontables
        /// </summary>
        public static DataSet Obtenercuentascontables(string solicitud, string nombre)
        {
            return DAPagos.Obtenercuentascontables(solicitud, nombre);
        }

        /// <summary>
        /// AltaFicha
        /// </summary>
        public static DataSet AltaFicha(int Idsucursal,
            DateTime FechaInicial,
            int idBanco,
            DateTime Fechadep,
            string tipoficha,
            decimal Importe,
            string xrefere,
            decimal Importec
            )
        {
            // The authorized flag is checked before the completed flag. Once a cut is authorized,
            // no one can add a slip, not even a user who could edit a completed cut. Only the
            // first row is read, and an empty result lets the operation continue.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            // For a cut that is completed but not authorized, the change is allowed only when the
            // modification permission check returns a non-zero employee.
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            if (Importec > 0)
            {
                //validar que el usuario tenga permiso para editar importec
                var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
            }
            // The slip permission result is passed to the data layer, which receives it along with
            // the data.
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.AltaFicha(Idsucursal, FechaInicial, idBanco, Fechadep, tipoficha, Importe, xrefere, Importec, permiso1);
        }

        /// <summary>
        /// Altapartida
        /// </summary>
        public static DataSet Altapartida(int Idsucursal,
            DateTime FechaInicial,
            string xrefere,
            string concepto,
            decimal Importe,
            string tipoasiento)
        {
            // The same order of checks applies here: an authorized cut always blocks, and a
            // completed cut blocks unless the modification permission is granted.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.Altapartida(Idsucursal, FechaInicial, xrefere, concepto, Importe, tipoasiento, permiso1);
        }

        /// <summary>
        /// modpartida
        /// </summary>
        public static DataSet modpartida(int idpartida,
            int Idsucursal,
            DateTime FechaInicial,
            string xrefere,
            string concepto,
            decimal Importe,
            string tipoasiento)
        {
            // Editing an entry follows the same cut-state rules as adding one, so entries of an
            // authorized cut stay fixed.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.modpartida(idpartida,
                Idsucursal,
                FechaInicial,
                xrefere,
                concepto,
                Importe,
                tipoasiento,
                permiso1);
        }

        /// <summary>
        /// Altavaucher
        /// </summary>
        public static DataSet Altavaucher(int Idsucursal,
            DateTime FechaInicial,
            int idBanco,
            DateTime Fechadep,
            string tipoficha,
            decimal Importe,
            string xrefere
            )
        {
            // Card vouchers follow the same cut-state rules as deposit slips.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.Altavaucher(Idsucursal, FechaInicial, idBanco, Fechadep, tipoficha, Importe, xrefere, permiso1);
        }

        /// <summary>
        /// ModFicha
        /// </summary>
        public static DataSet ModFicha(int idficha,
            int Idsucursal,
            DateTime FechaInicial,
            int idBanco,
            DateTime Fechadep,
            string tipoficha,
            decimal Importe,
            string xrefere,
            decimal Importec
            )
        {
            // Editing a slip follows the same cut-state rules as adding one.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            if (Importec > 0)
            {
                //validar que el usuario tenga permiso para editar importec
                var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
            }
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.ModFicha(idficha, Idsucursal, FechaInicial, idBanco, Fechadep, tipoficha, Importe, xrefere, Importec, permiso1);
        }

        /// <summary>
        /// Modvaucher
        /// </summary>
        public static DataSet Modvaucher(int idficha,
            int Idsucursal,
            DateTime FechaInicial,
            int idBanco,
            DateTime Fechadep,
            string tipoficha,
            decimal Importe,
            string xrefere
            )
        {
            // Editing a voucher follows the same cut-state rules as adding one.
            var ds = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds.Tables.Count > 0)
            {
                //si el corte esta autorizado
                var tabla = ds.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["autorizado"].ToString() == "1")
                        throw new ZeionException(Resources.corteautorizado);
            }
            var ds1 = DAPagos.consultarRealizarcorte(Idsucursal, FechaInicial, 0);
            if (ds1.Tables.Count > 0)
            {
                //si el corte esta realizado
                var tabla = ds1.Tables[0];
                if (tabla.Rows.Count > 0)
                    if (tabla.Rows[0]["cvestatus"].ToString() == "1")
                    {
                        var permiso = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_MODIFICACIONMETODOSPAGO);
                        if (permiso == 0)
                            throw new ZeionException(Resources.corterealizado);
                    }
            }
            var permiso1 = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_ALTAFICHA);
            return DAPagos.Modvaucher(idficha, Idsucursal, FechaInicial, idBanco, Fechadep, tipoficha, Importe, xrefere, permiso1);
        }
    }
}
