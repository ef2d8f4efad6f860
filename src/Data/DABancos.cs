using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Data {
    /// <summary>
    /// Static data-access methods for bank records. Every method accepts an optional connection so
    /// it can join a caller's connection or transaction instead of opening its own.
    /// </summary>
    public class DABancos {

        /// <summary>
        /// Obtiene la informacion de un banco en especifico a partir del identificador unico del mismo.
        /// </summary>
        /// <param name="id">Identificador unico del registro.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static Banco Obtener(uint id, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("Bancos.ObtenerPorId");
            c["P_Id"] = id;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    // Only the first row is read; if the procedure returns no row, the method
                    // returns null rather than throwing.
                    if (r.Read()) return new Banco(r);
                }
            }
            return null;
        }

        /// <summary>
        /// Obtiene y carga la información un registro llamando al listado de stores procedures correspondiente.
        /// </summary>
        /// <param name="registro">Registro en el que se almacenaran los datos.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Obtener(Banco registro, DbConnection conexion = null) {
            // Uses the same procedure as the id overload, but it fills the existing instance so
            // callers keep their reference.
            var c = CommandsHelper.GetCommand("Bancos.ObtenerPorId");
            c["P_Id"] = registro.Id;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    if (r.Read()) {
                        // Extract overwrites the fields of the given instance with the row's
                        // values, so any unsaved changes in it are lost.
                        registro.Extract(r);
                        return true;
                    }
                }
            }
            // False means no row matched the record's Id; the instance is left as it was.
            return false;
        }

        /// <summary>
        /// Obtiene una lista de los registros encontrados basandose en los filtros dados.
        /// </summary>
        /// <param name="status">Filtro: Estatus del o de los registros.</param>
        /// <param name="pagina">Numero de pagina que se mostrará. El valor 0 desactiva el paginado y muestra todos 
        /// los registros.</param>
        /// <param name="registros">Cantidad de registros a mostrar en la pagina en curso.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static Bancos Obtener(Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("Bancos.Obtener");
            // The status enum is sent as its text key from StatusHelper, not as its numeric value.
            c["P_CveStatus"] = StatusHelper.ToString(status);
            // A page of 0 turns paging off, so every matching record is returned and registros is
            // not used for paging.
            c["P_Pagina"] = pagina;
            c["P_Registros"] = registros;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    return new Bancos(r);
                }
            }
        }

        /// <summary>
        /// Inserta o actualiza el registro en la base de datos.
        /// </summary>
        /// <param name="registro">Registro a insertar o actualizar.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Guardar(Banco registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("Bancos.Guardar");
            // An Id of 0 marks the record as new; a nonzero Id updates that record.
            c["P_Id"] = registro.Id;
            c["P_Nombre"] = registro.Nombre;
            c["P_CveStatus"] = StatusHelper.ToString(registro.Status);
            c["P_Usuario"] = registro.ModificadoPor;
            bool actualizar = false;
            using (var tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                // The procedure returns the resulting Id in P_Id, and that value replaces the
                // record's Id. For an insert this is the new key.
                registro.Id = c.GetUInt(tw, "P_Id");
                // The reread runs on the transaction's connection, so it sees the uncommitted
                // write, and it brings back any values the database set. If the returned Id is 0,
                // there is no reread and the method returns false.
                if (registro.Id != 0) actualizar = Obtener(registro, tw.Connection);
                // Commit happens only after the reread. An exception before this point leaves the
                // using block without committing.
                tw.Commit();
            }
            return actualizar;
        }

        /// <summary>
        /// Cancela un registro.
        /// </summary>
        /// <param name="id">Identificador unico del registro.</param>
        /// <param name="idUsuario">Identifiacdor unico del usuario que realiza la operacion.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Cancelar(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("Bancos.Cancelar");
            c["P_Id"] = id;
            c["P_Usuario"] = idUsuario;
            // TryCommit runs the procedure and reports the result as a bool, either in the
            // caller's transaction or in one of its own.
            return c.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

    }
}
