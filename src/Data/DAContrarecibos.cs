/*
 * Static data-access routines for Contrarecibo records, following the same pattern as the cheque
 * routines. A named command from CommandsHelper gets its P_ parameters, then runs through
 * SqlHelper inside a ConnectionWrapper or TransactionWrapper built from Globales.ConnectionString,
 * or through TryCommit for the single-command writes. Type and status enums are converted to text
 * by their helper classes before being sent. Guardar depends on the by-id Obtener overload to
 * reload the saved record on the same connection before committing.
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
    public class DAContrarecibos {

        /// <summary>
        /// Returns null when no row is read; otherwise only the first row is used.
        /// </summary>
        public static Contrarecibo Obtener(uint id, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.ObtenerPorId");
            commandWrapper["P_Id"] = id;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    if (reader.Read()) return new Contrarecibo(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the given instance through Extract and returns true, or returns false without
        /// touching it; Guardar uses this to refresh a record after saving.
        /// </summary>
        public static bool Obtener(Contrarecibo registro, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.ObtenerPorId");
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
        /// Type and status reach the command as text from TipoContrareciboHelper and StatusHelper,
        /// and the list is built from the reader before it is disposed.
        /// </summary>
        public static Contrarecibos Obtener(DateTime fechaInicial, DateTime fechaFinal, TipoContrarecibo tipo, Status status = Status.COMPLETED, UInt32 pagina = 0, UInt32 registros = 0, DbConnection conexion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.Obtener");
            commandWrapper["P_FechaInicial"] = fechaInicial;
            commandWrapper["P_FechaFinal"] = fechaFinal;
            commandWrapper["P_CveTipo"] = TipoContrareciboHelper.ToString(tipo);
            commandWrapper["P_CveStatus"] = StatusHelper.ToString(status);
            commandWrapper["P_Pagina"] = pagina;
            commandWrapper["P_Registros"] = registros;
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion, null)) {
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, commandWrapper)) {
                    return new Contrarecibos(reader);
                }
            }
        }

        /// <summary>
        /// One command covers insert and update keyed on registro.Id. The id it yields replaces
        /// registro.Id, and only a nonzero id triggers the reload that decides the result.
        /// </summary>
        public static bool Guardar(Contrarecibo registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.Guardar");
            commandWrapper["P_Id"] = registro.Id;
            commandWrapper["P_Fecha"] = registro.Fecha;
            commandWrapper["P_FechaPago"] = registro.FechaPago;
            commandWrapper["P_Importe"] = registro.Importe;
            commandWrapper["P_CveTipo"] = TipoContrareciboHelper.ToString(registro.Tipo);
            commandWrapper["P_Usuario"] = registro.ModificadoPor;
            bool ok = false;
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                registro.Id = commandWrapper.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    ok = Obtener(registro, wrapper.Connection);
                // Commit runs even when the id came back 0 and the method will return false.
                wrapper.Commit();
            }
            return ok;
        }

        /// <summary>
        /// Both the record id and the user id are sent; TryCommit executes the command within the
        /// supplied connection and transaction and reports success as a bool.
        /// </summary>
        public static bool Cancelar(UInt32 id, UInt32 idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.Cancelar");
            commandWrapper["P_Id"] = id;
            commandWrapper["P_Usuario"] = idUsuario;
            return commandWrapper.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Links a payment to a contrarecibo with one command that carries both ids and the user,
        /// and the result comes straight from TryCommit.
        /// </summary>
        public static bool AplicarPago(uint idContrarecibo, uint idPago, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            Command commandWrapper = CommandsHelper.GetCommand("Contrarecibos.AplicarPago");
            commandWrapper["P_IdContrarecibo"] = idContrarecibo;
            commandWrapper["P_IdPago"] = idPago;
            commandWrapper["P_Usuario"] = idUsuario;
            return commandWrapper.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
    }
}
