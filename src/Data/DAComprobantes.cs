using System;
using System.Data;
using System.Data.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Zeion.Entities;

namespace Evlatia.DataLibrary.Data
{
    public class DAComprobantes
    {
        #region Métodos
        
        #region Obtener

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobante Obtener(uint id, DbConnection conexion = null)
        {
            // Each read below follows the same order. The header row is read and its reader is
            // closed before the address and lines are loaded, because those extra queries run on
            // the same connection, and many ADO.NET providers allow only one open reader per
            // connection.
            Comprobante registro = null;
            // Returns null when no row matches. In that case no address or line queries are run.
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorId");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        registro = new Comprobante(reader);
                }

                if (registro != null)
                {
                    // When the business-name id is not 1, the address comes from that business
                    // name's places. When it is 1, the address is built from the general address
                    // table using IdDireccion alone.
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }

                    // The lines are loaded with the id that was asked for, on the same connection.
                    // If the caller passed a connection inside a transaction, uncommitted lines
                    // are visible here.
                    registro.Conceptos = ObtenerConceptos(id, wrapper.Connection);
                }
            }
            return registro;
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static EmisionComprobante ObtenerParaEmitir(uint id, DbConnection conexion = null)
        {
            EmisionComprobante registro = null;
            var cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorId");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        registro = new EmisionComprobante(reader);
                }

                if (registro != null)
                {
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }

                    registro.Conceptos = ObtenerConceptos(id, wrapper.Connection);
                }
            }
            return registro;
        }

        /// <summary>
        /// This reads from the transfer-document query instead of the invoice one. The address rule
        /// and the line loading are the same as for an invoice.
        /// </summary>
        public static EmisionComprobante ObtenerParaEmitirTraslado(uint id, DbConnection conexion = null)
        {
            EmisionComprobante registro = null;
            var cmd = CommandsHelper.GetCommand("ComprobantesTraslado.ObtenerPorId");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        registro = new EmisionComprobante(reader);
                }

                if (registro != null)
                {
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }

                    registro.Conceptos = ObtenerConceptos(id, wrapper.Connection);
                }
            }
            return registro;
        }

        
        
        
        
        /// <summary>
        /// Obtiene la información del registro a través del Identificador.
        /// Si la información no se encuentra regresa falso
        /// </summary>
        /// <param name="registro">Registro por obtener.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>Si se obtuvo el registro del Identificador especificado.</returns>
        public static bool Obtener(Comprobante registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorId");
            cmd["P_Id"] = registro.Id;
            bool success = false;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                    {
                        // Extract overwrites the fields read from the row, including IdRazonSocial
                        // and IdDireccion. The address lookup below depends on those new values.
                        registro.Extract(reader);
                        success = true;
                    }
                }

                if (success)
                {
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }

                    // registro.Id is used here because Extract has already refreshed it from the
                    // row.
                    registro.Conceptos = ObtenerConceptos(registro.Id, wrapper.Connection);
                }
            }
            return success;
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobante ObtenerPorFolio(TipoComprobante tipo, string serie, uint folio, DbConnection conexion = null)
        {
            Comprobante registro = null;
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorFolio");
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);
            cmd["P_Serie"] = serie;
            cmd["P_Folio"] = folio;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        registro = new Comprobante(reader);
                }

                if (registro != null)
                {
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }

                    registro.Conceptos = ObtenerConceptos(registro.Id, wrapper.Connection);
                }
            }
            return registro;
        }

        /// <summary>
        /// Obtiene el registro a través del folio y serie del comprobante especificado.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="registro">Registro por obtener.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>Si se obtuvo el registro del Identificador especificado.</returns>
        public static bool ObtenerPorFolio(Comprobante registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorFolio");
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(registro.Tipo);
            cmd["P_Serie"] = registro.Serie;
            cmd["P_Folio"] = registro.Folio;
            bool success = false;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                    {
                        registro.Extract(reader);
                        success = true;
                    }
                }

                if (success)
                {
                    if (registro.IdRazonSocial != 1)
                        registro.Direccion = DARazonesSociales.ObtenerLugar(registro.IdRazonSocial, registro.IdDireccion, wrapper.Connection);
                    else
                    {
                        var direccionGral = DADirecciones.ObtenerDireccion(registro.IdDireccion, wrapper.Connection);
                        registro.Direccion = new Lugar(direccionGral);
                    }
                    registro.Conceptos = ObtenerConceptos(registro.Id, wrapper.Connection);
                }
            }
            return success;
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobantes ObtenerPorVenta(uint idVenta, TipoComprobante tipo, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorVenta");
            cmd["P_IdVenta"] = idVenta;
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                Comprobantes c;

                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    c = new Comprobantes(reader);
                }

                foreach (var comprobante in c)
                {
                    if (comprobante.Direccion == null)
                        comprobante.Direccion = DARazonesSociales.ObtenerLugar(comprobante.IdRazonSocial, comprobante.IdDireccion, wrapper.Connection);
                }

                return c;    
            }
        }

        /// <summary>
        /// This is the same as ObtenerPorVenta but without a type filter, and it uses a different
        /// stored query.
        /// </summary>
        public static Comprobantes ObtenerPorVentaFactura(uint idVenta, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorVentaWebServices");
            cmd["P_IdVenta"] = idVenta;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                Comprobantes c;

                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    c = new Comprobantes(reader);
                }

                foreach (var comprobante in c)
                {
                    if (comprobante.Direccion == null)
                        comprobante.Direccion = DARazonesSociales.ObtenerLugar(comprobante.IdRazonSocial, comprobante.IdDireccion, wrapper.Connection);
                }

                return c;    
            }
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static EmisionComprobantes EObtenerPorVenta(uint idVenta, TipoComprobante tipo, OrigenComprobante origen = OrigenComprobante.Ninguno, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorOrigen");
            cmd["P_IdVenta"] = idVenta;
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);
            cmd["P_CveOrigen"] = OrigenComprobanteHelper.ToString(origen);

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                EmisionComprobantes c;
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    c = new EmisionComprobantes(reader);
                }

                foreach (var comprobante in c)
                {
                    if (comprobante.Direccion == null)
                        comprobante.Direccion = DARazonesSociales.ObtenerLugar(comprobante.IdRazonSocial, comprobante.IdDireccion, wrapper.Connection);
                }

                return c;
            }
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobantes Obtener(TipoComprobante tipo, uint idMovimiento, uint idVenta, uint idRazonSocial, uint idDireccion, string serie, uint folio, DateTime fechaInicial, DateTime fechaFinal, OrigenComprobante origen, StatusComprobante status = StatusComprobante.Ninguno, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.Obtener");
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);
            cmd["P_IdMovimiento"] = idMovimiento;
            cmd["P_IdVenta"] = idVenta;
            cmd["P_IdRazonSocial"] = idRazonSocial;
            cmd["P_IdDireccion"] = idDireccion;
            // A blank or whitespace series is sent as "0", never as null or an empty string.
            cmd["P_Serie"] = (string.IsNullOrWhiteSpace(serie) ? "0" : serie);
            cmd["P_Folio"] = folio;
            cmd["P_FechaInicial"] = fechaInicial;
            cmd["P_FechaFinal"] = fechaFinal;
            cmd["P_CveOrigen"] = OrigenComprobanteHelper.ToString(origen);
            cmd["P_CveStatus"] = StatusComprobanteHelper.ToString(status);
            // pagina and registros default to 0, and they are passed as given.
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    return new Comprobantes(reader);
                }
            }
        }
        
        /// <summary>
        /// This is the same search and parameter rules as Obtener(...) above, returning
        /// EmisionComprobantes.
        /// </summary>
        public static EmisionComprobantes ObtenerParaEmitir(TipoComprobante tipo, uint idMovimiento, uint idVenta, uint idRazonSocial, uint idDireccion, string serie, uint folio, DateTime fechaInicial, DateTime fechaFinal, OrigenComprobante origen, StatusComprobante status = StatusComprobante.Ninguno, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.Obtener");
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);
            cmd["P_IdMovimiento"] = idMovimiento;
            cmd["P_IdVenta"] = idVenta;
            cmd["P_IdRazonSocial"] = idRazonSocial;
            cmd["P_IdDireccion"] = idDireccion;
            cmd["P_Serie"] = (string.IsNullOrWhiteSpace(serie) ? "0" : serie);
            cmd["P_Folio"] = folio;
            cmd["P_FechaInicial"] = fechaInicial;
            cmd["P_FechaFinal"] = fechaFinal;
            cmd["P_CveOrigen"] = OrigenComprobanteHelper.ToString(origen);
            cmd["P_CveStatus"] = StatusComprobanteHelper.ToString(status);
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    return new EmisionComprobantes(reader);
                }
            }
        }

        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobantes ObtenerPorCliente(uint idCliente, TipoComprobante tipo, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorCliente");
            cmd["P_IdCliente"] = idCliente;
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(tipo);

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                Comprobantes c;
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    c = new Comprobantes(reader);
                }

                foreach (var comprobante in c)
                {
                    if (comprobante.Direccion == null)
                        comprobante.Direccion = DARazonesSociales.ObtenerLugar(comprobante.IdRazonSocial, comprobante.IdDireccion, wrapper.Connection);
                }

                return c;
            }
        }
        
        /// <summary>
        /// Obtiene la información de la tabla a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Comprobantes ObtenerPorCancelar(DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerPorCancelar");

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    return new Comprobantes(reader);
                }
            }
        }

        /// <summary>
        /// The stored query creates the invoice or invoices for the sale. They are then re-read
        /// inside the same transaction, so the rows that were just created are visible before the
        /// commit.
        /// </summary>
        public static Comprobantes GenerarComprobantePorVenta(uint idVenta, uint idMovimientoCaja, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.GenerarFactura");
            cmd["P_IdVenta"] = idVenta;
            cmd["P_IdMovimientoCaja"] = idMovimientoCaja;
            cmd["P_Usuario"] = idUsuario;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(wrapper, cmd);
                // Every filter except the sale is given zero, "0" or DateTime.MinValue, so the
                // results are selected by idVenta alone.
                Comprobantes c = Obtener(TipoComprobante.Ninguno, 0, idVenta, 0, 0, "0", 0, DateTime.MinValue, DateTime.MinValue, OrigenComprobante.Ninguno, StatusComprobante.Ninguno, 0, 0, wrapper.Connection);

                if (c != null)
                {
                    foreach (var comprobante in c)
                    {
                        if (comprobante.Direccion == null)
                            comprobante.Direccion = DARazonesSociales.ObtenerLugar(comprobante.IdRazonSocial, comprobante.IdDireccion, wrapper.Connection);
                    }
                }

                // The commit comes after the read-back. An exception while reading or looking up
                // addresses disposes the wrapper before the commit.
                wrapper.Commit();
                return c;

            }
        }

        /// <summary>
        /// This stores the stamp data (UUID, XML, PDF, date) against the invoice. It returns the
        /// stamp read back from the database, or null when the update touched no rows.
        /// </summary>
        public static Timbre Emitir(uint idComprobante, DateTime fecha, string uuid, string xml, string pdf, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.Emitir");
            cmd["P_Id"] = idComprobante;
            cmd["P_Fecha"] = fecha;
            cmd["P_UUID"] = uuid;
            cmd["P_XML"] = xml;
            cmd["P_PDF"] = pdf;
            cmd["P_Usuario"] = idUsuario;
            Timbre timbre = null;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The stamp is only re-read when at least one row changed. The commit below runs
                // either way.
                if (SqlHelper.ExecuteNonQuery(wrapper, cmd) > 0)
                {
                    timbre = ObtenerTimbre(idComprobante, wrapper.Connection);
                }
                wrapper.Commit();
            }

            return timbre;
        }
        
        
        
        /// <summary>
        /// This is the transfer-document counterpart of Emitir. It uses its own stored query but
        /// reads the stamp back with ObtenerTimbre, not ObtenerTimbretraslado.
        /// </summary>
        public static Timbre EmitirTraslado(uint idComprobante, DateTime fecha, string uuid, string xml, string pdf,uint idUsuario, 
            DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.TrasladoEmitir");
            cmd["P_Id"] = idComprobante;
            cmd["P_Fecha"] = fecha;
            cmd["P_UUID"] = uuid;
            cmd["P_XML"] = xml;
            cmd["P_PDF"] = pdf;
            cmd["P_Usuario"] = idUsuario;
            Timbre timbre = null;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                if (SqlHelper.ExecuteNonQuery(wrapper, cmd) > 0)
                {
                    timbre = ObtenerTimbre(idComprobante, wrapper.Connection);
                }
                wrapper.Commit();
            }

            return timbre;
        }
        
        
        
        /// <summary>
        /// Actualiza la información extra de la tabla detallada
        /// </summary>
        /// <param name=registro></param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool AdicionalInfoComprobante(uint id, string el, string co, string fo, int fe, string mo, 
            string mn, string cd, uint np, int uc, string nc, int ic =0 , DbConnection conexion = null
            , DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.EmisionInfo");
            cmd["P_IDC"] = id;
            cmd["P_Email"] =el;
            cmd["P_CuentaPago"] = co;
            cmd["P_FormaPago"] = fo;
            cmd["P_FormaPagoEnum"] = fe;
            cmd["P_MetodoPago"] = mo;
            cmd["P_MetodoPagoNombre"] = mn;
            cmd["P_CondicionPago"] = cd;
            cmd["P_NumeroParcialidades"] = np;
            cmd["P_UsoCFDI"] = uc;
            cmd["P_NombreUsoCFDI"] = nc;
            // ic defaults to 0 when no cash desk is given.
            cmd["P_IDCaja"] = ic;
            // TryCommit reports success as a bool, using the caller's connection and transaction
            // when they are supplied.
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
        
        
        
        
        
        /// <summary>
        /// Asocia el comprobante sustituto con el comprobante sustituido.
        /// </summary>
        /// <param name=registro></param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool AsociarPorSustitucion(uint idSustituto, uint idSustituido, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.AsociarPorSustitucion");
            cmd["P_IdSustituto"] = idSustituto;
            cmd["P_IdSustituido"] = idSustituido;
            cmd["P_IdUsuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }


        /// <summary>
        /// This inserts or updates the header. The stored query returns the id through P_Id, so a
        /// new record passes its current Id and receives the stored one.
        /// </summary>
        public static bool Guardar(Comprobante registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.GuardarComprobante");
            cmd["P_Id"] = registro.Id;
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(registro.Tipo);
            cmd["P_CveOrigen"] = OrigenComprobanteHelper.ToString(registro.Origen);
            cmd["P_IdMovimiento"] = registro.IdMovimiento;
            cmd["P_IdVenta"] = registro.IdVenta;
            cmd["P_IdRazonSocial"] = registro.IdRazonSocial;
            cmd["P_IdDireccion"] = registro.IdDireccion;
            cmd["P_Serie"] = registro.Serie;
            cmd["P_Folio"] = registro.Folio;
            cmd["P_Fecha"] = registro.Fecha;
            cmd["P_PctImpuesto"] = registro.PorcentajeImpuesto;
            cmd["P_PctInteres"] = registro.PorcentajeInteres;
            cmd["P_Subtotal"] = registro.Subtotal;
            cmd["P_PrimerPago"] = registro.PrimerPago;
            cmd["P_Intereses"] = registro.Intereses;
            cmd["P_Impuesto"] = registro.Impuesto;
            cmd["P_Importe"] = registro.Importe;
            cmd["P_Observaciones"] = registro.Observaciones;
            cmd["P_CveStatus"] = StatusComprobanteHelper.ToString(registro.Status);
            cmd["P_Usuario"] = registro.ModificadoPor;
            bool success = false;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // registro.Id is overwritten with the returned value, even when that value is 0. A
                // 0 is treated as not saved, and no reload is done.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    success = Obtener(registro, wrapper.Connection);
                // The commit happens after the reload, even when the reload found no row. The
                // method then returns false, but the write is still committed.
                wrapper.Commit();
            }

            return success;
        }

        /// <summary>
        /// This is the same flow as Guardar(Comprobante) but with the transfer-document save query.
        /// The reload still uses the invoice read query.
        /// </summary>
        public static bool GuardarComprobanteTraslado(Comprobante registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.GuardarComprobanteTraslado");
            cmd["P_Id"] = registro.Id;
            cmd["P_CveTipo"] = TipoComprobanteHelper.ToString(registro.Tipo);
            cmd["P_CveOrigen"] = OrigenComprobanteHelper.ToString(registro.Origen);
            cmd["P_IdMovimiento"] = registro.IdMovimiento;
            cmd["P_IdVenta"] = registro.IdVenta;
            cmd["P_IdRazonSocial"] = registro.IdRazonSocial;
            cmd["P_IdDireccion"] = registro.IdDireccion;
            cmd["P_Serie"] = registro.Serie;
            cmd["P_Folio"] = registro.Folio;
            cmd["P_Fecha"] = registro.Fecha;
            cmd["P_PctImpuesto"] = registro.PorcentajeImpuesto;
            cmd["P_PctInteres"] = registro.PorcentajeInteres;
            cmd["P_Subtotal"] = registro.Subtotal;
            cmd["P_PrimerPago"] = registro.PrimerPago;
            cmd["P_Intereses"] = registro.Intereses;
            cmd["P_Impuesto"] = registro.Impuesto;
            cmd["P_Importe"] = registro.Importe;
            cmd["P_Observaciones"] = registro.Observaciones;
            cmd["P_CveStatus"] = StatusComprobanteHelper.ToString(registro.Status);
            cmd["P_Usuario"] = registro.ModificadoPor;
            bool success = false;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    success = Obtener(registro, wrapper.Connection);
                wrapper.Commit();
            }

            return success;
        }
        
        
        
        
        
        /// <summary>
        /// This only changes the date. Success is whatever TryCommit reports.
        /// </summary>
        public static bool CambiarFecha(uint idComprobante, DateTime fecha, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.CambiarFecha");
            cmd["P_Id"] = idComprobante;
            cmd["P_Fecha"] = fecha;
            cmd["P_Usuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);            
        }

        public static bool Cancelar(uint idComprobante, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.Cancelar");
            cmd["P_Id"] = idComprobante;
            cmd["P_Usuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// The lookup is by series and number only. No type is sent.
        /// </summary>
        public static bool VerificarCancelado(string serie, uint folio, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.Cancelado");
            cmd["P_Serie"] = serie;
            cmd["P_Folio"] = folio;
            return cmd.GetBoolean(Globales.ConnectionString, conexion);
        }
        #endregion


        #region Métodos comprobantes detalle

        #region Obtener

        /// <summary>
        /// Obtiene la información del concepto a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Concepto ObtenerConcepto(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.ObtenerPorId");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        return new Concepto(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Obtiene la información del concepto a través del Identificador.
        /// </summary>
        /// <param name="registro">El registro a poblar con la información.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static bool ObtenerConcepto(Concepto registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                    {
                        registro.Extract(reader);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Obtiene la información del concepto a través del Identificador.
        /// Si la información no se encuentra regresa vacío
        /// </summary>
        /// <param name="Id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Concepto ObtenerConceptoPorArticulo(uint idComprobante, uint idArticulo, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.ObtenerPorArticulo");
            cmd["P_IdComprobante"] = idComprobante;
            cmd["P_IdArticulo"] = idArticulo;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        return new Concepto(reader);
                }
            }
            return null;
        }
        
        public static bool ObtenerConceptoPorArticulo(Concepto registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.ObtenerPorArticulo");
            cmd["P_IdComprobante"] = registro.IdComprobante;
            cmd["P_IdArticulo"] = registro.IdArticulo;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                    {
                        registro.Extract(reader);
                        return true;
                    }
                }
            }
            return false;
        }
        
        
        
        /// <summary>
        /// Obtiene la colección de conceptos por comprobante.
        /// </summary>
        /// <param name="idComprobante">El identificador del comprobante por obtener los conceptos.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Conceptos ObtenerConceptos(uint idComprobante, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.ObtenerPorComprobante");
            cmd["P_IdComprobante"] = idComprobante;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    return new Conceptos(reader);
                }
            }
        }
        
        #endregion

        #region Guardar

        /// <summary>
        /// Guarda la información en la tabla detalle.
        /// </summary>
        /// <param name=registro></param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool Guardar(Concepto registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.Guardar");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdComprobante"] = registro.IdComprobante;
            cmd["P_IdArticulo"] = registro.IdArticulo;
            cmd["P_Cantidad"] = registro.Cantidad;
            cmd["P_Iva"] = registro.IVA;
            cmd["P_Importe"] = registro.ImporteTotal;
            cmd["P_Usuario"] = registro.ModificadoPor;
            bool success = false;

            using (var wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                var id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                {
                    registro.Id = id;
                    // The line is reloaded on the same connection so values set by the database
                    // are visible before the commit.
                    success = ObtenerConcepto(registro, wrapper.Connection);
                }
                wrapper.Commit();
            }

            return success;
        }

        #endregion


        #region Eliminar

        /// <summary>
        /// Elimina un registro de la tabla a través de su identificador.
        /// </summary>
        /// <param name="id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool EliminarConcepto(uint id, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.EliminarPorId");
            cmd["P_Id"] = id;
            // P_RowCount is an output parameter, so it is seeded with 0 before the call. The
            // result is true only when at least one row was deleted.
            cmd["P_RowCount"] = 0;
            return (cmd.GetUIntWithCommit(Globales.ConnectionString, "P_RowCount", conexion, transaccion) != 0);
        }

        /// <summary>
        /// Elimina un registro de la tabla a través de su identificador.
        /// </summary>
        /// <param name="id">Identificador del registro.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool EliminarConcepto(uint idComprobante, uint idArticulo, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.EliminarPorArticulo");
            cmd["P_IdComprobante"] = idComprobante;
            cmd["P_IdArticulo"] = idArticulo;
            // This deletes by invoice and article. It returns true when any row was removed.
            cmd["P_RowCount"] = 0;
            return (cmd.GetUIntWithCommit(Globales.ConnectionString, "P_RowCount", conexion, transaccion) != 0);
        }

        /// <summary>
        /// Elimina un registro de la tabla a través de su referencia de comprobante.
        /// </summary>
        /// <param name="idComprobante">Referencia de comprobante por eliminar sus conceptos.</param>
        /// <param name="Conexion">Conección a la base de datos.</param>
        /// <param name="Transaccion">Transacción de base de datos.</param>
        /// <returns>Verdadero en caso de éxito, falso en caso contrario.</returns>
        public static bool EliminarConceptos(uint idComprobante, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesDeta.EliminarPorComprobante");
            cmd["P_IdComprobante"] = idComprobante;
            // This removes every line of the invoice. It returns false when the invoice had no
            // lines, so an empty invoice reads as a failure.
            cmd["P_RowCount"] = 0;
            return (cmd.GetUIntWithCommit(Globales.ConnectionString, "P_RowCount", conexion, transaccion) != 0);
        }

        #endregion

        #endregion




        /// <summary>
        /// Obtiene la información del sustituido por comprobante.
        /// </summary>
        /// <param name="idComprobante">El identificador del comprobante por obtener el sustituido.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Timbre ObtenerSustituido(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerSustituido");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        return new Timbre(reader);
                }
            }
            return null;
        }
        
        
        
        /// <summary>
        /// Obtiene la información del timbre por comprobante.
        /// </summary>
        /// <param name="idComprobante">El identificador del comprobante por obtener el timbre.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Timbre ObtenerTimbre(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerTimbre");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        return new Timbre(reader);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Obtiene la información del timbre por comprobante.
        /// </summary>
        /// <param name="idComprobante">El identificador del comprobante por obtener el timbre.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static Timbre ObtenerTimbretraslado(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerTimbreTraslado");
            cmd["P_Id"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    if (reader.Read())
                        return new Timbre(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// This marks the stamp of the given invoice as cancelled. The invoice id is sent as
        /// P_IdComprobante.
        /// </summary>
        public static bool CancelarTimbre(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.CancelarTimbre");
            cmd["P_IdComprobante"] = id;
            cmd["P_Usuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }


        /// <summary>
        /// Verifica si la referencia por venta tiene factura asociada al SAT.
        /// </summary>
        /// <param name="idComprobante">El identificador del comprobante.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static bool VentaFacturada(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.VentaFacturada");
            cmd["P_IdVenta"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return (Convert.ToUInt32(SqlHelper.ExecuteScalar(wrapper, cmd)) != 0);
            }
        }

        /// <summary>
        /// Verifica si la referencia por venta tiene si está a crédito
        /// </summary>
        /// <param name="id">El identificador de la venta.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static bool VentaCredito(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.VentaCredito");
            cmd["P_IdVenta"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return (Convert.ToUInt32(SqlHelper.ExecuteScalar(wrapper, cmd)) != 0);
            }
        }

        /// <summary>
        /// Verifica si la referencia por venta está cancelada.
        /// </summary>
        /// <param name="idComprobante">El identificador de la venta.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static bool VentaCancelada(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.VentaCancelada");
            cmd["P_IdVenta"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return (Convert.ToUInt32(SqlHelper.ExecuteScalar(wrapper, cmd)) != 0);
            }
        }

        /// <summary>
        /// Verifica si la referencia por venta es un apartado.
        /// </summary>
        /// <param name="idComprobante">El identificador de la venta.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static bool VentaEsApartado(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.VentaEsApartado");
            cmd["P_IdVenta"] = id;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return (Convert.ToUInt32(SqlHelper.ExecuteScalar(wrapper, cmd)) != 0);
            }
        }

        /// <summary>
        /// Obtiene el identificador del cliente que le corresponde a una venta.
        /// </summary>
        /// <param name="idComprobante">El identificador de la venta.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static uint ObtenerIdClientePorVenta(uint idVenta, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobantes.ObtenerIdClientePorVenta");
            cmd["P_IdVenta"] = idVenta;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return (Convert.ToUInt32(SqlHelper.ExecuteScalar(wrapper, cmd)));
            }
        }

        /// <summary>
        /// Obtiene la información de pagos del comprobante.
        /// </summary>
        /// <param name="idComprobante">El identificador de la venta.</param>
        /// <param name="conexion">Conección a la base de datos.</param>
        /// <returns>El registro de información solicitado.</returns>
        public static ComprobantePagos ObtenerInfoPagos(uint idComprobante, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesPagos.Obtener");
            cmd["P_IdComprobante"] = idComprobante;

            using (var wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (var reader = SqlHelper.ExecuteReader(wrapper, cmd))
                {
                    return new ComprobantePagos(reader);
                }
            }
        }

        public static bool AsignarComision(uint idComprobante, uint idPago, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesPagoComisiones.Asignar");
            cmd["P_IdComprobante"] = idComprobante;
            cmd["P_IdPago"] = idPago;
            cmd["P_Usuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
        #endregion
    }
}
