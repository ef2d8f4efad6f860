/*
 * Static data-access routines for Cheque records. Each method takes a named command from
 * CommandsHelper and fills its P_ parameters. It then runs the command through SqlHelper or the
 * command itself, inside a connection or transaction wrapper built from Globales.ConnectionString.
 * Lookups return a single Cheque, a Cheques collection, or null or false when no row is read. The
 * save methods send every field, write the id the command yields back into the record, then reload
 * the record on the same connection with the by-id Obtener overload. Every method accepts an
 * optional existing connection, and the writes also accept a transaction, so calls can share one
 * unit of work.
 */
using System;
using System.Data.Common;

using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

using Evlatia.Entities;

using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data {
    public class DACheques {

        /// <summary>
        /// Returns a new Cheque built from the first row of the by-id lookup, or null when the
        /// reader yields no row; any further rows are ignored.
        /// </summary>
        public static Cheque Obtener(uint id, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.ObtenerPorId");
            commandWrapper["P_Id"] = id;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    if (reader.Read()) return new Cheque(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes an existing instance instead of creating one: Extract overwrites registro's
        /// fields from the first row and the method returns true, or it returns false and registro
        /// is left untouched. Guardar and GuardarUltrac rely on this overload to reload a record
        /// after saving.
        /// </summary>
        public static bool Obtener(Cheque registro, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.ObtenerPorId");
            commandWrapper["P_Id"] = registro.Id;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    if (reader.Read()) {
                        registro.Extract(reader);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first matching row is used, so if several cheques share a payment the rest are
        /// dropped.
        /// </summary>
        public static Cheque ObtenerPorPago(uint idPago, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.ObtenerPorPago");
            commandWrapper["P_IdPago"] = idPago;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    if (reader.Read()) return new Cheque(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// A folio is looked up together with its bank id, both sent to the command; null comes
        /// back when nothing matches.
        /// </summary>
        public static Cheque ObtenerPorFolio(uint idBanco, String folio, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.ObtenerPorFolio");
            commandWrapper["P_IdBanco"] = idBanco;
            commandWrapper["P_Folio"] = folio;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    if (reader.Read()) return new Cheque(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// The Cheques collection is constructed from the open reader before the using blocks
        /// dispose it, so its constructor has to consume the rows immediately.
        /// </summary>
        public static Cheques ObtenerPorVenta(uint idVenta, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.ObtenerPorVenta");
            commandWrapper["P_IdVenta"] = idVenta;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    return new Cheques(reader);
                }
            }
        }

        /// <summary>
        /// The idVenta argument is sent as P_Id to a command whose name follows a different style
        /// from the others in this class.
        /// </summary>
        public static Cheques ObtenerPorproveedor(uint idVenta, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("ChequesProveedor_ObtenerPorIdpago");
            commandWrapper["P_Id"] = idVenta;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    return new Cheques(reader);
                }
            }
        }

        /// <summary>
        /// Filters by payment, bank, date range and status. Status is sent as the text from
        /// StatusHelper.ToString and defaults to COMPLETED; pagina and registros are passed through
        /// unchanged and default to 0.
        /// </summary>
        public static Cheques Obtener(uint idPago, uint idBanco, DateTime fechaInicial, DateTime fechaFinal, Status status = Status.COMPLETED, uint pagina = 0, uint registros = 0, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.Obtener");
            commandWrapper["P_IdPago"] = idPago;
            commandWrapper["P_IdBanco"] = idBanco;
            commandWrapper["P_FechaInicial"] = fechaInicial;
            commandWrapper["P_FechaFinal"] = fechaFinal;
            commandWrapper["P_CveStatus"] = StatusHelper.ToString(status);
            commandWrapper["P_Pagina"] = pagina;
            commandWrapper["P_Registros"] = registros;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    return new Cheques(reader);
                }
            }
        }

        /// <summary>
        /// One command serves both insert and update, with registro.Id sent as P_Id; the id it
        /// yields is written back to registro.
        /// </summary>
        public static bool Guardar(Cheque registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.Guardar");
            commandWrapper["P_Id"] = registro.Id;
            commandWrapper["P_IdPago"] = registro.IdPago;
            commandWrapper["P_IdBanco"] = registro.IdBanco;
            commandWrapper["P_Fecha"] = registro.Fecha;
            commandWrapper["P_Folio"] = registro.Folio;
            commandWrapper["P_Spei"] = registro.Spei;
            commandWrapper["P_Cuenta"] = registro.Cuenta;
            commandWrapper["P_IdBancoDestino"] = registro.IdBancoDestino;
            commandWrapper["P_CuentaDestino"] = registro.CuentaDestino;
            commandWrapper["P_Sello"] = registro.Sello;
            commandWrapper["P_NumeroCertificado"] = registro.NumeroCertificado;
            commandWrapper["P_CadenaCDA"] = registro.CadenaCDA;
            commandWrapper["P_Usuario"] = registro.ModificadoPor;
            bool ok = false;
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                // GetUInt is the only call that executes the save, and P_Id is what it reads back.
                // A result of 0 leaves ok false and skips the reload, yet Commit below still runs.
                registro.Id = commandWrapper.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    ok = Obtener(registro, wrapper.Connection);
                wrapper.Commit();
            }
            return ok;
        }

        /// <summary>
        /// Sends the same parameters as Guardar but uses AutoCommitTransactionWrapper. It makes no
        /// explicit Commit call and returns straight from inside the using block.
        /// </summary>
        public static bool GuardarUltrac(Cheque registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.Guardar");
            commandWrapper["P_Id"] = registro.Id;
            commandWrapper["P_IdPago"] = registro.IdPago;
            commandWrapper["P_IdBanco"] = registro.IdBanco;
            commandWrapper["P_Fecha"] = registro.Fecha;
            commandWrapper["P_Folio"] = registro.Folio;
            commandWrapper["P_Spei"] = registro.Spei;
            commandWrapper["P_Cuenta"] = registro.Cuenta;
            commandWrapper["P_IdBancoDestino"] = registro.IdBancoDestino;
            commandWrapper["P_CuentaDestino"] = registro.CuentaDestino;
            commandWrapper["P_Sello"] = registro.Sello;
            commandWrapper["P_NumeroCertificado"] = registro.NumeroCertificado;
            commandWrapper["P_CadenaCDA"] = registro.CadenaCDA;
            commandWrapper["P_Usuario"] = registro.ModificadoPor;
            bool ok = false;
            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                registro.Id = commandWrapper.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return Obtener(registro, wrapper.Connection);
                // Reached only when the returned id is 0, so the result is false.
                return ok;
            }
        }

        /// <summary>
        /// Only the id is sent to the delete command; TryCommit runs it with the given connection
        /// and transaction, and its bool result is returned.
        /// </summary>
        public static bool Eliminar(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Cheques.Eliminar");
            commandWrapper["P_Id"] = id;
            return commandWrapper.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
    }
}
