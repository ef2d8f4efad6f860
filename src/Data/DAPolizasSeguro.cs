using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Data {
    /// <summary>
    /// Data access for insurance policies sold with a sale. Policies can be filtered by sale,
    /// invoice, beneficiary and status.
    /// </summary>
    public class DAPolizasSeguro {

        /// <summary>
        /// Obtiene la información una poliza a partir del identificador unico de la misma.
        /// </summary>
        /// <param name="id">Identificador unico del registro.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static PolizaSeguro Obtener(uint id, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.ObtenerPorId");
            c["P_Id"] = id;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    // Returns null when no row exists for the id.
                    if (r.Read()) return new PolizaSeguro(r);
                }
            }
            return null;
        }

        /// <summary>
        /// Obtiene y carga la información un registro llamando al listado de stores procedures correspondiente.
        /// </summary>
        /// <param name="registro">Registro en el que se almacenaran los datos.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Obtener(PolizaSeguro registro, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.ObtenerPorId");
            c["P_Id"] = registro.Id;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    if (r.Read()) {
                        // Overwrites the fields of the given instance with the stored row.
                        registro.Extract(r);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Obtiene una lista de los registros encontrados basandose en los filtros dados.
        /// </summary>
        /// <param name="idVenta">Filtro: Identificador único de la operacion.</param>
        /// <param name="idFactura">Filtro: Identificador único de la facturación.</param>
        /// <param name="beneficiario">Filtro: estructura del nombre del beneficiario.</param>
        /// <param name="status">Filtro: Estatus del o de los registros.</param>
        /// <param name="pagina">Numero de pagina que se mostrará. El valor 0 desactiva el paginado y muestra todos 
        /// los registros.</param>
        /// <param name="registros">Cantidad de registros a mostrar en la pagina en curso.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static PolizasSeguro Obtener(uint idVenta, uint idFactura, string beneficiario, Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.Obtener");
            c["P_IdVenta"] = idVenta;
            c["P_IdFactura"] = idFactura;
            // The text is passed as it is, and the procedure decides how it matches the
            // beneficiary's name parts. Zero ids are passed through as well; whether 0 means "no
            // filter" is decided by the procedure.
            c["P_Beneficiario"] = beneficiario;
            c["P_CveStatus"] = StatusHelper.ToString(status);
            c["P_Pagina"] = pagina;
            c["P_Registros"] = registros;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    // The collection is built while the reader is open, because the using blocks
                    // dispose the reader and the connection when the method returns.
                    return new PolizasSeguro(r);
                }
            }
        }

        /// <summary>
        /// Obtiene la poliza asociada a una operacion.
        /// </summary>
        /// <param name="idVenta">Filtro: Identificador único de la operacion.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static PolizaSeguro ObtenerPorVenta(uint idVenta, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.ObtenerPorVenta");
            c["P_IdVenta"] = idVenta;
            using (var cw = new ConnectionWrapper(Globales.ConnectionString, conexion)) {
                using (var r = SqlHelper.ExecuteReader(cw, c)) {
                    // Only the first row is used, so if a sale has more than one policy, the
                    // others are ignored.
                    if (r.Read()) return new PolizaSeguro(r);
                }
            }
            return null;
        }

        /// <summary>
        /// Inserta o actualiza el registro en la base de datos.
        /// </summary>
        /// <param name="registro">Registro a insertar o actualizar.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Guardar(PolizaSeguro registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.Guardar");
            c["P_Id"] = registro.Id;
            c["P_IdVenta"] = registro.IdVenta;
            c["P_IdFactura"] = registro.IdFactura;
            c["P_Nombre"] = registro.Nombre;
            c["P_SegundoNombre"] = registro.SegundoNombre;
            c["P_Paterno"] = registro.Paterno;
            c["P_Materno"] = registro.Materno;
            // The start and end dates are sent as they are, with no check that the start comes
            // before the end.
            c["P_FechaInicial"] = registro.FechaInicial;
            c["P_FechaFinal"] = registro.FechaFinal;
            c["P_CveStatus"] = StatusHelper.ToString(registro.Status);
            c["P_Usuario"] = registro.ModificadoPor;
            bool actualizar = false;
            using (var tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                // The Id returned by the procedure replaces the record's Id, for a new insert or
                // an existing update.
                registro.Id = c.GetUInt(tw, "P_Id");
                // The reread uses the transaction's connection, so the result includes values the
                // database assigned, and it happens before Commit.
                if (registro.Id != 0) actualizar = Obtener(registro, tw.Connection); 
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
        public static PolizaSeguro Cancelar(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("PolizasSeguro.Cancelar");
            c["P_Id"] = id;
            c["P_Usuario"] = idUsuario;
            PolizaSeguro registro = null;
            using (var tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                // The policy is reread only if the cancel changed at least one row. Zero affected
                // rows gives null, so an unknown id or an already-cancelled policy both come back
                // as null.
                if (SqlHelper.ExecuteNonQuery(tw, c) > 0) registro = Obtener(id, tw.Connection);
                // Commit runs even when no rows were affected. The returned instance reflects the
                // state read inside the transaction.
                tw.Commit();
            }
            return registro;
        }

    }
}
