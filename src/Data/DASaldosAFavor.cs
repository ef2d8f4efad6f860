using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Data {
    /// <summary>
    /// Data access for customer credit balances. Unlike the other classes, it reads through the
    /// generic GetEntity and GetCollection helpers instead of its own readers.
    /// </summary>
    public class DASaldosAFavor {

        /// <summary>
        /// Obtiene la información del saldo a partir del identificador unico del mismo.
        /// </summary>
        /// <param name="id">Identificador unico del registro.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static SaldoAFavor Obtener(uint id, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.ObtenerPorId");
            c["P_Id"] = id;
            // The as cast gives null if the helper returns nothing or returns an object of another
            // type.
            return c.GetEntity(Globales.ConnectionString, typeof(SaldoAFavor), conexion) as SaldoAFavor;
        }

        /// <summary>
        /// Obtiene la informacion de un saldo dentro del registro.
        /// </summary>
        /// <param name="registro">Registro en el que se almacenaran los datos.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool ObtenerPorId(SaldoAFavor registro, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.ObtenerPorId");
            c["P_Id"] = registro.Id;
            // Execute fills the given instance in place. The bool result is what Guardar returns
            // to its callers.
            return c.Execute(Globales.ConnectionString, registro, conexion);
        }

        /// <summary>
        /// Obtiene los registros de saldos a favor.
        /// </summary>
        /// <param name="status">Filtro: Estatus del o de los registros.</param>
        /// <param name="pagina">Numero de pagina que se mostrará. El valor 0 desactiva el paginado y muestra todos 
        /// los registros.</param>
        /// <param name="registros">Cantidad de registros a mostrar en la pagina en curso.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static SaldosAFavor Obtener(Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.Obtener");
            c["P_CveStatus"] = StatusHelper.ToString(status);
            c["P_Pagina"] = pagina;
            c["P_Registros"] = registros;
            // A page of 0 returns every record with the given status.
            return c.GetCollection(Globales.ConnectionString, typeof(SaldosAFavor), conexion) as SaldosAFavor;
        }

        /// <summary>
        /// Obtiene los saldos a favor de un cliente en especifico.
        /// </summary>
        /// <param name="idCliente">Identificador unico del cliente.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static SaldosAFavor ObtenerPorCliente(uint idCliente, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.ObtenerPorCliente");
            c["P_IdCliente"] = idCliente;
            return c.GetCollection(Globales.ConnectionString, typeof(SaldosAFavor), conexion) as SaldosAFavor;
        }

        /// <summary>
        /// Obtiene los registros de saldos a favor de un cliente disponibles para ser devueltos.
        /// </summary>
        /// <param name="idCliente">Identificador unico del cliente.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static SaldosAFavor ObtenerParaDevolucion(uint idCliente, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.ObtenerParaDevolucion");
            c["P_IdCliente"] = idCliente;
            // Only the procedure decides which balances can be refunded. This method just passes
            // the customer id.
            return c.GetCollection(Globales.ConnectionString, typeof(SaldosAFavor), conexion) as SaldosAFavor;
        }

        /// <summary>
        /// Obtiene el saldo a favor generado por un origen en especifico.
        /// </summary>
        /// <param name="origen">Tipo de origen del saldo.</param>
        /// <param name="idOrigen">Identificador único del origen.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static SaldoAFavor ObtenerPorOrigen(TipoOrigenSaldoAFavor origen, uint idOrigen, DbConnection conexion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.ObtenerPorOrigen");
            // The origin is sent as its text key, so the pair of origin key and origin id is how a
            // balance is looked up by what created it.
            c["P_CveOrigen"] = TipoOrigenSaldoAFavorHelper.ToString(origen);
            c["P_IdOrigen"] = idOrigen;
            // Returns null when no balance was created by this origin.
            return c.GetEntity(Globales.ConnectionString, typeof(SaldoAFavor), conexion) as SaldoAFavor;
        }

        /// <summary>
        /// Aplica un saldo a favor a un pago.
        /// </summary>
        /// <param name="idSaldo">Identificador unico del saldo.</param>
        /// <param name="idPago">Identifiacdor unico del pago.</param>
        /// <param name="idUsuario">Identifiacdor unico del usuario que realiza la operacion.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Aplicar(uint idSaldo, uint idPago, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            // This only links an existing balance to a payment. Any check on the available amount
            // is done by the procedure.
            var c = CommandsHelper.GetCommand("SaldosAFavor.Aplicar");
            c["P_IdSaldo"] = idSaldo;
            c["P_IdPago"] = idPago;
            c["P_Usuario"] = idUsuario;
            return c.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Inserta o actualiza el registro en la base de datos.
        /// </summary>
        /// <param name="registro">Registro a insertar o actualizar.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Guardar(SaldoAFavor registro, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.Guardar");
            c["P_Id"] = registro.Id;
            c["P_CveOrigen"] = TipoOrigenSaldoAFavorHelper.ToString(registro.Origen);
            c["P_IdOrigen"] = registro.IdOrigen;
            c["P_IdCliente"] = registro.IdCliente;
            // The amount is sent as it was entered. It is not rounded or validated here.
            c["P_Importe"] = registro.Importe;
            c["P_Usuario"] = registro.ModificadoPor;
            bool actualizar = false;
            using (var tw = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion)) {
                // The key returned by the procedure replaces registro.Id. If it is 0, there is no
                // reread and the method returns false.
                registro.Id = c.GetUInt(tw, "P_Id");
                // The reread runs inside the open transaction, before Commit, so it sees the row
                // just written.
                if (registro.Id != 0) actualizar = ObtenerPorId(registro, tw.Connection);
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
            var c = CommandsHelper.GetCommand("SaldosAFavor.Cancelar");
            // This parameter is named P_IdSaldo, while the Bancos and PolizasSeguro cancel
            // procedures use P_Id. A parameter name must match what its procedure expects.
            c["P_IdSaldo"] = id;
            c["P_Usuario"] = idUsuario;
            return c.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Autoriza el registro con el importe indicado.
        /// </summary>
        /// <param name="id">Identificador unico del registro.</param>
        /// <param name="importe">Nuevo importe del saldo.</param>
        /// <param name="idUsuario">Identifiacdor unico del usuario que realiza la operacion.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Autorizar(uint id, decimal importe, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.Autorizar");
            c["P_IdSaldo"] = id;
            // The given amount is sent as P_Saldo, so authorizing can set a value different from
            // the amount originally requested.
            c["P_Saldo"] = importe;
            c["P_Usuario"] = idUsuario;
            return c.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Registra la devolución sobre un registro de saldo a favor.
        /// </summary>
        /// <param name="idSaldo">Identificador unico del saldo.</param>
        /// <param name="idMovimiento">Identificador unico del movimiento.</param>
        /// <param name="idUsuario">Identifiacdor unico del usuario que realiza la operacion.</param>
        /// <param name="conexion">Conexion a utilizar. Si es nula se crea una de forma automatica.</param>
        /// <param name="transaccion">Transaccion a utilizar. Si es nula se crea una de forma automatica.</param>
        public static bool Devolver(uint idSaldo, uint idMovimiento, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null) {
            var c = CommandsHelper.GetCommand("SaldosAFavor.Devolver");
            c["P_IdSaldo"] = idSaldo;
            // Links the refund to a cash-desk movement. The caller has to create that movement
            // first, ideally in the same transaction.
            c["P_IdMovimientoCaja"] = idMovimiento;
            c["P_Usuario"] = idUsuario;
            return c.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

    }
}
