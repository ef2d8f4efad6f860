/*
 * Static data-access layer for payment records and for related cash-desk, accounting-entry and
 * credit-payment operations. Each method fetches a named command from CommandsHelper, binds its P_
 * parameters, and runs it through SqlHelper or through the command's own helpers. Read methods
 * wrap an optional caller connection in ConnectionWrapper. Most payment reads then attach the
 * cheque from DACheques on that same connection, and list reads first check the payment method
 * through DAMetodosPago. Write methods wrap an optional caller connection and transaction in
 * TransactionWrapper, often reread the affected record on transaction.Connection before calling
 * Commit, and return it. No state is kept between calls, and every method builds its own command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;
using System.Transactions;

namespace Evlatia.DataLibrary.Data
{
    ///<summary>Procesa información relacionada con la forma de pagos.</summary>
    public class DAPagos
    {
        /// <summary>
        /// Loads one payment by id and, when a row comes back, attaches its cheque from DACheques.
        /// The cheque lookup runs whatever the payment method is. Returns null when no row matches,
        /// and callers such as Aplicar and Desaplicar pass that null straight back to their own
        /// callers.
        /// </summary>
        public static Pago Obtener(uint id, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorId");
            command["P_Id"] = id;
            Pago registro = null;
            // conexion may be null, in which case the wrapper has only Globales.ConnectionString
            // to work from. The cheque lookup below is handed connection.Connection, so both
            // queries run on the same connection.
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (DbDataReader reader = SqlHelper.ExecuteReader(connection, command))
                {
                    // Only the first row is read; any further rows the command returns are
                    // ignored.
                    if (reader.Read())
                        registro = new Pago(reader);
                }
                // This check sits after the reader's using block, so the reader is closed before
                // the cheque query runs on the same connection and only one reader is open on it
                // at a time.
                if (registro != null)
                {
                    registro.Cheque = DACheques.ObtenerPorPago(id, connection.Connection);
                }
            }
            return registro;
        }

        /// <summary>
        /// Refreshes an existing Pago in place from the row with its current Id and reports whether
        /// that row exists. It uses the same command as Obtener(uint), but Extract writes into the
        /// caller's instance instead of creating one. That is why InsertarPago and Aplicar(uint,
        /// Pago, ...) hand back the caller's own object, updated.
        /// </summary>
        public static bool ObtenerPorId(Pago registro, DbConnection conexion = null)
        {
            // The id is taken into a local before the read, and the cheque lookup below uses that
            // local rather than whatever Extract leaves in registro.Id.
            uint id = registro.Id;
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorId");
            command["P_Id"] = id;
            bool resultado = false;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (DbDataReader reader = SqlHelper.ExecuteReader(connection, command))
                {
                    // With no row, registro is left untouched and the method returns false.
                    if (reader.Read())
                    {
                        registro.Extract(reader); 
                        resultado = true;
                    }
                }
                // The cheque is fetched only for a matched row; on a miss registro keeps its
                // previous Cheque value along with everything else.
                if(resultado)
                {
                    registro.Cheque = DACheques.ObtenerPorPago(id, connection.Connection);
                }
            }
            return resultado;
        }

        /// <summary>
        /// Lists payments filtered by a general Status converted by StatusHelper. pagina and
        /// registros go to the command unchanged, and zero for both is the default that gets sent.
        /// All cheque loading happens in the shared private Obtener(Command).
        /// </summary>
        public static Pagos Obtener(Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Obtener");
            command["P_CveStatus"] = StatusHelper.ToString(status);
            command["P_Pagina"] = pagina;
            command["P_Registros"] = registros;
            return Obtener(command, conexion);
        }
        
        /// <summary>
        /// Shared reader for every list query of plain payments: fills a Pagos collection from the
        /// command's rows, then attaches cheques only to payments whose method is marked as cheque.
        /// Example: three rows with IdMetodoPago 4, 4 and 7 cause two DAMetodosPago lookups, for 4
        /// and for 7. They also cause one DACheques lookup per payment whose method has EsCheque
        /// equal to Logical.Si.
        /// </summary>
        private static Pagos Obtener(Command command, DbConnection conexion = null)
        {
            Pagos registros = new Pagos();
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (DbDataReader reader = SqlHelper.ExecuteReader(connection, command))
                {
                    // Extract consumes the reader, and the using block closes it before the
                    // per-payment lookups below issue their own commands on the connection.
                    registros.Extract(reader);
                }
                // An empty result skips every method and cheque lookup, so an empty Pagos is
                // returned without further queries.
                if (registros.Count>0)
                {
                    DbConnection conexionCheque = connection.Connection;

                    uint id;
                    MetodoPago tipo;
                    // Caches each payment method by id for the length of this call only, so a
                    // method shared by many payments is fetched once. Nothing is kept between
                    // calls.
                    Dictionary<uint, MetodoPago> metodos = new Dictionary<uint, MetodoPago>();
                    foreach (Pago pago in registros)
                    {
                        id = pago.IdMetodoPago;
                        if (!metodos.ContainsKey(id))
                        {
                            // The method lookup runs on the same connection that produced the
                            // list.
                            tipo = DAMetodosPago.Obtener(id, conexionCheque);
                            metodos.Add(id,tipo);
                        }
                        else
                            tipo = metodos[id];

                        // Unlike the single-payment reads, the cheque is fetched here only for
                        // cheque-type methods, so other payments keep whatever Cheque value
                        // Extract left.
                        if(tipo.EsCheque==Evlatia.Entities.Logical.Si)
                            pago.Cheque = DACheques.ObtenerPorPago(pago.Id, conexionCheque);
                    }
                }
            }
            return registros;
        }
        /// <summary>
        /// Same flow as Obtener(Command), but it fills the PagosEx collection with PagoEx items,
        /// with the same per-call method cache and the same cheque-only lookup. The two loops are
        /// line-for-line alike and stay consistent only if edited together.
        /// </summary>
        private static PagosEx ObtenerEx(Command command, DbConnection conexion = null)
        {
            PagosEx registros = new PagosEx();
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (DbDataReader reader = SqlHelper.ExecuteReader(connection, command))
                {
                    registros.Extract(reader);
                }
                if (registros.Count > 0)
                {
                    DbConnection conexionCheque = connection.Connection;

                    uint id;
                    MetodoPago tipo;
                    Dictionary<uint, MetodoPago> metodos = new Dictionary<uint, MetodoPago>();
                    // The foreach casts each item to PagoEx, so an item of any other type in the
                    // collection throws InvalidCastException.
                    foreach (PagoEx pago in registros)
                    {
                        id = pago.IdMetodoPago;
                        if (!metodos.ContainsKey(id))
                        {
                            tipo = DAMetodosPago.Obtener(id, conexionCheque);
                            metodos.Add(id, tipo);
                        }
                        else
                            tipo = metodos[id];

                        if (tipo.EsCheque == Evlatia.Entities.Logical.Si)
                            pago.Cheque = DACheques.ObtenerPorPago(pago.Id, conexionCheque);
                    }
                }
            }
            return registros;
        }

        /// <summary>
        /// Runs the same Pagos.Obtener command as the Status overload, but takes the status from
        /// request.Status as a StatusPago converted by StatusPagoHelper. No other field of request
        /// is sent.
        /// </summary>
        public static Pagos Obtener(Pago request, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Obtener");
            command["P_CveStatus"] = StatusPagoHelper.ToString(request.Status);
            command["P_Pagina"] = pagina;
            command["P_Registros"] = registros;
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Lists the payments Pagos.ObtenerPorVenta returns for a sale, through the shared reader,
        /// so cheque-method payments come back with their cheques. Generar uses it to return
        /// freshly generated payments.
        /// </summary>
        public static Pagos ObtenerPorVenta(uint idVenta, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorVenta");
            command["P_IdVenta"] = idVenta;
            return Obtener(command, conexion);
        }
        /// <summary>
        /// Same as the overload above, but runs a separate command that also filters by a
        /// StatusPago converted by StatusPagoHelper.
        /// </summary>
        public static Pagos ObtenerPorVenta(uint idVenta, StatusPago status, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorVentaStatus");
            command["P_IdVenta"] = idVenta;
            command["P_CveStatus"] = StatusPagoHelper.ToString(status);
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Loads the payment linked to a comprobante id. Like Obtener(uint), it reads only the
        /// first row and attaches the cheque for any method type, taking the id for that lookup
        /// from the row because no payment id is known beforehand.
        /// </summary>
        public static Pago ObtenerPorComprobante(uint idComprobante, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorComprobante");
            command["P_IdComprobante"] = idComprobante;
            Pago registro = null;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                using (DbDataReader reader = SqlHelper.ExecuteReader(connection, command))
                {
                    if (reader.Read())
                        registro = new Pago(reader);
                }
                if (registro != null)
                {
                    registro.Cheque = DACheques.ObtenerPorPago(registro.Id, connection.Connection);
                }
            }
            return registro;
        }
        /// <summary>
        /// Lists payments for a given date through the shared reader. The DateTime is sent as it
        /// is, including any time part.
        /// </summary>
        public static Pagos ObtenerParaContrareciboUltrahogar(DateTime fecha, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerParaContrareciboUltrahogar");
            command["P_Fecha"] = fecha;
            return Obtener(command, conexion);
        }
        public static Pagos ObtenerPorCobrarParaOrdenTransporte(uint idVenta, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorCobrarParaOrdenTransporte");
            command["P_IdOrden"] = idVenta;
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Lists the payments tied to one credit payment id. ObtenerCreditosPorVenta calls this
        /// once for each PagoCredito it returns.
        /// </summary>
        public static Pagos ObtenerPorPagoUltracredito(uint idPagoCredito, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPorPagoUltracredito");
            command["P_IdPagoCredito"] = idPagoCredito;
            return Obtener(command, conexion);
        }
        
        /// <summary>
        /// Runs Pagos.Generar for a sale inside a transaction and returns that sale's payments,
        /// read back on the same connection before Commit. When the command affects no rows, the
        /// reread is skipped and an empty Pagos comes back instead of null, so callers can iterate
        /// the result without a null check.
        /// </summary>
        public static Pagos Generar(uint idVenta,uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Generar");
            command["P_IdVenta"] = idVenta;
            command["P_Usuario"] = idUsuario;
            Pagos registros = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The affected-row count from ExecuteNonQuery is the only success signal here;
                // zero leaves registros null until the ?? below.
                if (SqlHelper.ExecuteNonQuery(transaction, command) > 0)
                    registros = ObtenerPorVenta(idVenta, transaction.Connection);
                // Commit is called whether or not rows were affected; it is reached only when
                // neither call above throws.
                transaction.Commit();
            }
            return registros??new Pagos();
        }

        /// <summary>
        /// Applies an amount against an existing payment through Pagos.Pagar with P_IdSaldo fixed
        /// at zero, then returns the payment reread by id inside the same transaction. The
        /// affected-row count is not checked, so the result depends only on whether the reread
        /// finds the payment: null when it does not.
        /// </summary>
        public static Pago Aplicar(uint idMovimiento, 
            uint idPago, 
            uint idMetodoPago, 
            decimal importe, 
            uint idUsuario,
            DbConnection conexion = null, 
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Pagar");
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_IdPago"] = idPago;
            command["P_IdMetodoPago"] = idMetodoPago;
            command["P_Importe"] = importe;
            command["P_Usuario"] = idUsuario;
            command["P_IdSaldo"] = 0;

            Pago registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                registro = Obtener(idPago, transaction.Connection);
                transaction.Commit();
            }
            return registro;
        }
        /// <summary>
        /// Identical to the previous overload except that the caller's idSaldo is sent as
        /// P_IdSaldo. Passing zero produces exactly the command the overload without it sends.
        /// </summary>
        public static Pago Aplicar(uint idMovimiento,
            uint idPago,
            uint idMetodoPago,
            decimal importe,
            uint idUsuario,
            uint idSaldo,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Pagar");
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_IdPago"] = idPago;
            command["P_IdMetodoPago"] = idMetodoPago;
            command["P_Importe"] = importe;
            command["P_Usuario"] = idUsuario;
            command["P_IdSaldo"] = idSaldo;

            Pago registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The reread uses transaction.Connection and runs before Commit, after the write
                // on that same connection.
                SqlHelper.ExecuteNonQuery(transaction, command);
                registro = Obtener(idPago, transaction.Connection);
                transaction.Commit();
            }
            return registro;
        }

        /// <summary>
        /// Applies a payment described by a Pago: Id, IdMetodoPago and Importe fill the command,
        /// and ModificadoPor is sent as the user. After the write, ObtenerPorId refreshes the same
        /// Pago instance in place, so the caller's object ends up holding the stored values and its
        /// cheque. The return value says whether that reread found a row.
        /// </summary>
        public static bool Aplicar(uint idMovimiento, Pago registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Pagar");
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_IdPago"] = registro.Id;
            command["P_IdMetodoPago"] = registro.IdMetodoPago;
            command["P_Importe"] = registro.Importe;
            command["P_Usuario"] = registro.ModificadoPor;
            command["P_IdSaldo"] = 0;

            bool resultado = false;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                resultado = ObtenerPorId(registro, transaction.Connection);
                transaction.Commit();
            }
            return resultado;
        }

        /// <summary>
        /// Same shape as Aplicar(uint, Pago, ...) but runs Pagos.PagarDacion, with P_IdSaldo fixed
        /// at zero and the caller's Pago refreshed in place afterwards.
        /// </summary>
        public static bool AplicarDacion(uint idMovimiento, Pago registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.PagarDacion");
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_IdPago"] = registro.Id;
            command["P_IdMetodoPago"] = registro.IdMetodoPago;
            command["P_Importe"] = registro.Importe;
            command["P_Usuario"] = registro.ModificadoPor;
            command["P_IdSaldo"] = 0;

            bool resultado = false;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                resultado = ObtenerPorId(registro, transaction.Connection);
                transaction.Commit();
            }
            return resultado;
        }

        /// <summary>
        /// Reverses an application for one payment and cash movement through Pagos.Desaplicar.
        /// Returns the payment reread before Commit, or null when no row matches the id.
        /// </summary>
        public static Pago Desaplicar(uint idPago, uint idMovimiento, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Desaplicar");
            command["P_IdPago"] = idPago;
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_Usuario"] = idUsuario;
            Pago registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                registro = Obtener(idPago, transaction.Connection);
                transaction.Commit();
            }
            return registro;
        }

        /// <summary>
        /// Returns the DataSet that Cajas.Obtenercuentascontables yields for a solicitud and a
        /// name. A DataSet holds its rows in memory once filled, and this one is built inside the
        /// using block, so the rows are already loaded when it is returned.
        /// </summary>
        public static DataSet Obtenercuentascontables(string solicitud, string nombre, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Obtenercuentascontables");
            command["P_Solicitud"] = solicitud;
            command["P_Nombre"] = nombre;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return  SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Executes Cajas.AplicaFicha inside its own TransactionWrapper, which receives the
        /// caller's connection and transaction when given. If ExecuteNonQuery throws, Commit is not
        /// reached. Importe and Importec are two separate amounts sent unchanged.
        /// </summary>
        public static DataSet AltaFicha(
          int Idsucursal, 
          DateTime FechaInicial, 
          int idBanco,
          DateTime Fechadep,
          string tipoficha,
          decimal Importe,
          string xrefere,
          decimal Importec,
            uint idUsuario,

            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.AplicaFicha");
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_Idbanco"] = idBanco;
            command["P_Fechadep"] = Fechadep;
            command["P_Tipoficha"] = tipoficha;
            command["P_Importe"] = Importe;
            command["P_Refere"] = xrefere;
            command["P_Importec"] = Importec;
            command["P_Usuario"] = idUsuario;


            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }

        /// <summary>
        /// Writes an accounting entry through Cajas.Aplicapartida inside a transaction. concepto
        /// and tipoasiento are free strings passed unchanged; this method does no validation of
        /// them.
        /// </summary>
        public static DataSet Altapartida( 
          int Idsucursal,
          DateTime FechaInicial,
          string  xrefere,
          string concepto,
          decimal Importe,
          string tipoasiento,
          uint idUsuario,

          DbConnection conexion = null,
          DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Aplicapartida");
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_refere"] = xrefere;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_Usuario"] = idUsuario;
             
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }
        /// <summary>
        /// Edits an existing entry identified by idpartida through Cajas.modpartida, sending the
        /// same fields as Altapartida plus the id. The affected-row count is not examined, so a
        /// missing idpartida is not reported by this method.
        /// </summary>
        public static DataSet modpartida(
         int idpartida,
         int Idsucursal,
         DateTime FechaInicial,
         string xrefere,
         string concepto,
         decimal Importe,
         string tipoasiento,
         uint idUsuario,

         DbConnection conexion = null,
         DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.modpartida");
            command["P_Idpartida"] = idpartida;
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_refere"] = xrefere;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_Usuario"] = idUsuario;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }


        /// <summary>
        /// Records a vaucher through Cajas.Aplicavaucher. Its parameters match AltaFicha's except
        /// that no second amount (Importec) is sent.
        /// </summary>
        public static DataSet Altavaucher(
      int Idsucursal,
      DateTime FechaInicial,
      int idBanco,
      DateTime Fechadep,
      string tipoficha,
      decimal Importe,
      string xrefere,

      uint idUsuario,

      DbConnection conexion = null,
      DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Aplicavaucher");
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_Idbanco"] = idBanco;
            command["P_Fechadep"] = Fechadep;
            command["P_Tipoficha"] = tipoficha;
            command["P_Importe"] = Importe;
            command["P_Refere"] = xrefere;
            command["P_Usuario"] = idUsuario;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;
        }



        /// <summary>
        /// Edits a ficha by idficha through Cajas.ModiFicha, sending the same fields as AltaFicha
        /// plus the id.
        /// </summary>
        public static DataSet ModFicha(
        int idficha,
        int Idsucursal,
        DateTime FechaInicial,
        int idBanco,
        DateTime Fechadep,
        string tipoficha,
        decimal Importe,
        string xrefere,
        decimal Importec,
          uint idUsuario,

          DbConnection conexion = null,
          DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.ModiFicha");
            command["P_Idficha"] = idficha;
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_Idbanco"] = idBanco;
            command["P_Fechadep"] = Fechadep;
            command["P_Tipoficha"] = tipoficha;
            command["P_Importe"] = Importe;
            command["P_Refere"] = xrefere;
            command["P_Importec"] = Importec;
            command["P_Usuario"] = idUsuario;


            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }


        /// <summary>
        /// Edits a vaucher by idficha through Cajas.Modivaucher. The id keeps the parameter name
        /// P_Idficha used by the ficha commands.
        /// </summary>
        public static DataSet Modvaucher(
      int idficha,
      int Idsucursal,
      DateTime FechaInicial,
      int idBanco,
      DateTime Fechadep,
      string tipoficha,
      decimal Importe,
      string xrefere,

      uint idUsuario,

      DbConnection conexion = null,
      DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Modivaucher");
            command["P_Idficha"] = idficha;
            command["P_Idsucursal"] = Idsucursal;
            command["P_FechaInicial"] = FechaInicial;
            command["P_Idbanco"] = idBanco;
            command["P_Fechadep"] = Fechadep;
            command["P_Tipoficha"] = tipoficha;
            command["P_Importe"] = Importe;
            command["P_Refere"] = xrefere;
            command["P_Usuario"] = idUsuario;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;
        }

        /// <summary>
        /// Removes a ficha by id through TryCommit, which reports the outcome as a bool instead of
        /// a result set. The next two methods differ from this one only in the command name.
        /// </summary>
        public static bool CancelarDetalle(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Bajafichasporid");
            command["P_Id"] = id;
            command["P_Usuario"] = idUsuario;
            return command.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
        public static bool CancelarDetallevaucher(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Bajavauchersporid");
            command["P_Id"] = id;
            command["P_Usuario"] = idUsuario;
            return command.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
        public static bool Cancelarpartida(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Bajapartidaporid");
            command["P_Id"] = id;
            command["P_Usuario"] = idUsuario;
            return command.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }
        /// <summary>
        /// Changes the payment method and bank of a record by id through Cajas.modificartipopago.
        /// Both ids are sent unsigned and unchecked, so zero reaches the command as zero.
        /// </summary>
        public static bool Modificartipopago(uint id,uint idmetodopago, uint idbanco, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.modificartipopago");
            command["P_Id"] = id;
            command["P_Idmetodopago"] = idmetodopago;
            command["P_Idbanco"] = idbanco;
            command["P_Usuario"] = idUsuario;
            return command.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Runs ChequesPagos.DesaplicarChequesantesdePagos for a folio inside a transaction.
        /// </summary>
        public static ChequesPagarDesaplicar DesaplicarPagosCheques(string folio, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("ChequesPagos.DesaplicarChequesantesdePagos");
            command["P_Folio"] = folio;
            ChequesPagarDesaplicar registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return registro;
        }

        /// <summary>
        /// Same flow as the first Aplicar overload, run through Pagos.CobrarAlEntregar and without
        /// a P_IdSaldo parameter: write, reread the payment by id on the transaction's connection,
        /// then Commit.
        /// </summary>
        public static Pago CobrarAlEntregar(uint idMovimiento,
            uint idPago,
            uint idMetodoPago,
            decimal importe,
            uint idUsuario,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.CobrarAlEntregar");
            command["P_IdMovimientoCaja"] = idMovimiento;
            command["P_IdPago"] = idPago;
            command["P_IdMetodoPago"] = idMetodoPago;
            command["P_Importe"] = importe;
            command["P_Usuario"] = idUsuario;

            Pago registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                registro = Obtener(idPago, transaction.Connection);
                transaction.Commit();
            }
            return registro;
        }
        /// <summary>
        /// Inserta un pago
        /// </summary>
        public static bool InsertarPago(Pago pago,
         uint idUsuario,
            DbConnection conexion = null,

         DbTransaction transaccion = null)
        {
            // The command depends on whether the payment already has a comprobante. A non-zero
            // IdComprobante selects Pagos.InsertarS and binds that id, while zero selects
            // Pagos.InsertarR without it. Example: IdComprobante 15 sends InsertarS with
            // P_IdComprobante 15, and IdComprobante 0 sends InsertarR.
            Command command;
            uint idc = pago.IdComprobante;
            if (idc!= 0)
            {
                command = CommandsHelper.GetCommand("Pagos.InsertarS");
                command["P_IdPago"] = pago.Id;
                command["P_IdVenta"] = pago.IdVenta;
                command["P_IdComprobante"] = idc;
            }
            else
            {
                command = CommandsHelper.GetCommand("Pagos.InsertarR");
                command["P_IdPago"] = pago.Id;
                command["P_IdVenta"] = pago.IdVenta;
            }
            // These parameters are bound after the branch so both commands receive them. Tipo is
            // converted by TipoPagoHelper, and the user comes from idUsuario, not from the Pago.
            command["P_FechaProgramada"] = pago.FechaProgramada;
            command["P_Importe"] = pago.Importe;
            command["P_IdMetodoPago"] = pago.IdMetodoPago;
            command["P_Tipo"] = TipoPagoHelper.ToString(pago.Tipo);
            command["P_Usuario"] = idUsuario;
            bool resultado = false;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The command is run through GetUInt, which yields the value under P_IdPago; that
                // parameter carried pago.Id in. Zero counts as failure, leaving pago unchanged and
                // the result false.
                uint idGenerado = command.GetUInt(transaction, "P_IdPago");
                if (idGenerado != 0)
                {
                    // Id is overwritten before the reread so ObtenerPorId loads the new row into
                    // this same instance, cheque included.
                    pago.Id = idGenerado;
                    resultado = ObtenerPorId(pago, transaction.Connection);
                }

                // Commit is called even when the returned id is zero; only an exception skips it.
                transaction.Commit();
            }
            return resultado;
        }
        /// <summary>
        /// Changes a payment's method through Pagos.Actualizar. idSaldoAFavor defaults to zero, so
        /// callers without a saldo id send zero.
        /// </summary>
        public static bool ActualizarPago(uint idPago,
            uint idMetodoPago,
            uint idUsuario,
            uint idSaldoAFavor = 0,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Actualizar");
            command["P_ID"] = idPago;
            command["P_IdMetodoPago"] = idMetodoPago;
            command["P_IdUsuario"] = idUsuario;
            command["P_IdSaldoAFavor"] = idSaldoAFavor;

            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }

        /// <summary>
        /// Sets a new amount on one payment through Pagos.ActualizarImporte and returns TryCommit's
        /// result. The decimal is sent unchanged, with no range check in this method.
        /// </summary>
        public static bool ActualizarImporte(uint idPago, decimal importe, uint idUsuario,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ActualizarImporte");
            command["P_ID"] = idPago;
            command["P_Importe"] = importe;
            command["P_IdUsuario"] = idUsuario;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }
        /// <summary>
        /// Links a payment to a comprobante and also sends the caller's serie, folio and status,
        /// with the status converted by StatusComprobanteHelper. AsociarComprobante below links by
        /// the two ids alone, using a different command.
        /// </summary>
        public static bool AsociarComprobanteParcialidad(uint idPago,
            uint idComprobante,
            string serie,
            uint folio,
            StatusComprobante status,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.AsociarComprobante");
            command["P_IdPago"] = idPago;
            command["P_IdComprobante"] = idComprobante;
            command["P_SerieOriginal"] = serie;
            command["P_FolioOriginal"] = folio;
            command["P_CveStatusOriginal"] = StatusComprobanteHelper.ToString(status);
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }
        /// <summary>
        /// Runs Webservicesconsulta.estadodecuentaparasegundoscreditos for a solicitud through
        /// TryCommit and returns only whether it succeeded.
        /// </summary>
        public static bool generarordennuevocredito(string solicitud,
         DbConnection conexion = null,
         DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Webservicesconsulta.estadodecuentaparasegundoscreditos");
            command["P_solicitud"] = solicitud;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }
        
        /// <summary>
        /// Links a payment to a comprobante id through Pagos.AsociarConComprobante and returns
        /// TryCommit's result.
        /// </summary>
        public static bool AsociarComprobante(uint idPago,
            uint idComprobante,
            DbConnection conexion = null,
            DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.AsociarConComprobante");
            command["P_IdPago"] = idPago;
            command["P_IdComprobante"] = idComprobante;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }
        /// <summary>
        /// Stores idpagoweb, a signed int, against the unsigned payment id through TryCommit.
        /// </summary>
        public static bool PagosActualizaridpagoweb(uint idPago,
            int idpagoweb,

          DbConnection conexion = null,
          DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Actualizaridpagoweb");
            command["P_IdPago"] = idPago;
            command["P_Idpagoweb"] = idpagoweb;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }


        /// <summary>
        /// Runs Pagos.Intercambiar between two payments and returns them reread on the
        /// transaction's connection before Commit: origin first, destination second, and a third
        /// payment when the command yields a non-zero id under P_IdPagoSaldo. Example: a yielded
        /// value of 0 gives a two-item Pagos; any other value adds that payment as the third item.
        /// </summary>
        public static Pagos Intercambiar(uint idPagoOrigen, uint idPagoDestino, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.Intercambiar");
            command["P_IdPagoSaldo"]=idPagoOrigen;
            command["P_IdOrigen"]=idPagoOrigen;
            command["P_IdDestino"]=idPagoDestino;
            command["P_Usuario"] = idUsuario;
            Pagos registros = new Pagos();
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // Each reread goes through Obtener(uint) on this connection, so every entry is
                // that method's result, with its cheque attached when a row is found.
                DbConnection conexionPago= transaction.Connection;
                uint idPagoSaldo = command.GetUInt(transaction, "P_IdPagoSaldo");
                registros.Add(Obtener(idPagoOrigen, conexionPago));
                registros.Add(Obtener(idPagoDestino, conexionPago));
                if (idPagoSaldo != 0)
                    registros.Add(Obtener(idPagoSaldo, conexionPago));
                transaction.Commit();
            }
            return registros;

        }

        /// <summary>
        /// Cancels a payment with observations. The payment is reread only when TryCommit reports
        /// success, so a failed cancellation returns null, and Commit is still called on the
        /// wrapper.
        /// </summary>
        public static Pago Cancelar(uint idPago, string observaciones, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.CancelarConObservaciones");
            command["P_IdPago"] = idPago;
            command["P_Observaciones"] = observaciones;
            command["P_Usuario"] = idUsuario;
            Pago registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                if (command.TryCommit(transaction))
                    registro = Obtener(idPago,transaction.Connection);
                transaction.Commit();
            }
            return registro;

        }

        /// <summary>
        /// Lists the payments Pagos.ObtenerComisionesSinFacturar returns for a branch, through the
        /// shared reader, so cheque-method payments carry their cheques.
        /// </summary>
        public static Pagos ObtenerComisionesSinFacturar(uint idSucursal, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerComisionesSinFacturar");
            command["P_IdSucursal"] = idSucursal;
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Same as above, keyed by comprobante id through Pagos.ObtenerComisionesPorComprobante.
        /// </summary>
        public static Pagos ObtenerComisionesPorComprobante(uint idComprobante, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerComisionesPorComprobante");
            command["P_IdComprobante"] = idComprobante;
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Returns the DataSet of Reportes.CierreDeCajafaccontabilidad for a branch and date.
        /// P_IdUsuario is a fixed number in the code, not a caller value.
        /// </summary>
        public static DataSet ObtenerCorteportiposdepagos(int xsucursal, DateTime xfecha, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Reportes.CierreDeCajafaccontabilidad");
            command["P_IdUsuario"] = 1163;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Returns the póliza query result for a branch and date. xgenera is sent as P_Bandera
        /// unchanged; this method gives it no meaning of its own.
        /// </summary>
        public static DataSet Obtenervisualizarpoliza(int xsucursal, DateTime xfecha,int xgenera ,DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("poliza.Consultacompaccorte2");
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            command["P_Bandera"] = xgenera;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Returns the provider expense póliza query keyed by date, account key and reference key,
        /// with vparam sent as P_Bandera.
        /// </summary>
        public static DataSet Obtenervisualizarpolizaprov(DateTime fecha,string cuenta, string referencia,int vparam, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("poliza.consultacompacproveedoresEgresos");
            command["P_Fecha"] = fecha;
            command["P_Cuentaclave"] = cuenta;
            command["P_referenciaclave"] = referencia;
            command["P_Bandera"] = vparam;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }


        /// <summary>
        /// Same kind of query keyed by idcomprobante and date instead of account and reference
        /// keys, through poliza.consultacompacproveedoresEgresosNC.
        /// </summary>
        public static DataSet Obtenervisualizarpolizaprovnc(int idcomprobante, DateTime Fecha, int vparam, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("poliza.consultacompacproveedoresEgresosNC");
            command["P_idcomprobante"] = idcomprobante;
            command["P_Fecha"] = Fecha;
            command["P_Bandera"] = vparam;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Edits a provider entry by idpartida through Cajas.modpartidaProveedores inside a
        /// transaction, sending the account and reference keys along with the entry fields.
        /// </summary>
        public static DataSet modpartidaprov(
    int idpartida,
    string xrefere,
    string concepto,
    decimal Importe,
    string tipoasiento,
    uint idUsuario,
        string cuentaclave,
        string referenciaclave,
        DbConnection conexion = null,
    DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.modpartidaProveedores");
            command["P_Idpartida"] = idpartida;
            command["P_Refere"] = xrefere;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_Usuario"] = idUsuario;
            command["P_cuentaclave"] = cuentaclave;
            command["P_referenciaclave"] = referenciaclave;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }

        /// <summary>
        /// Same as modpartidaprov but through Cajas.modpartidaProveedoresnc and without the account
        /// and reference keys.
        /// </summary>
        public static DataSet modpartidaprovnc(
  int idpartida,
  string xrefere,
  string concepto,
  decimal Importe,
  string tipoasiento,
  uint idUsuario,
      DbConnection conexion = null,
  DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.modpartidaProveedoresnc");
            command["P_Idpartida"] = idpartida;
            command["P_Refere"] = xrefere;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_Usuario"] = idUsuario;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;

        }

        /// <summary>
        /// Removes a provider entry by id by running Cajas.BajapartidaporidProveedores through
        /// ExecuteDataset, and returns whatever result set it yields.
        /// </summary>
        public static DataSet cancelarpartidaprov(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.BajapartidaporidProveedores");
            command["P_Id"] = id;
            command["P_Usuario"] = idUsuario;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }
        /// <summary>
        /// Same as cancelarpartidaprov, through Cajas.BajapartidaporidProveedoresnc.
        /// </summary>
        public static DataSet cancelarpartidaprovnc(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.BajapartidaporidProveedoresnc");
            command["P_Id"] = id;
            command["P_Usuario"] = idUsuario;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Inserts a provider entry through Cajas.AplicapartidaProveedores. xrefere is sent as
        /// P_Cuenta and referencia as P_Referencia, alongside the separate account and reference
        /// keys.
        /// </summary>
        public static DataSet Altapartidaprov(
          DateTime tenerfecha,
          string xrefere,
            string referencia,
          string concepto,
          decimal Importe,
          string tipoasiento,
          string  cuentaclave,
            string  referenciaclave,
            uint idUsuario,

          DbConnection conexion = null,
          DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.AplicapartidaProveedores");
            command["P_Fecha"] = tenerfecha;
            command["P_Cuenta"] = xrefere;
            command["P_Referencia"] = referencia;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_cuentaclave"] = cuentaclave;
            command["P_referenciaclave"] = referenciaclave;
            command["P_Usuario"] = idUsuario;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;
        }
        /// <summary>
        /// Inserts an entry through Cajas.AplicapartidaProveedoresnc. idsolicitud is sent as
        /// P_idcomprobante, and no date is sent.
        /// </summary>
        public static DataSet Altapartidaprovnc(
         string xrefere,
           string referencia,
         string concepto,
         decimal Importe,
         string tipoasiento,
         int idsolicitud,
           uint idUsuario,

         DbConnection conexion = null,
         DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.AplicapartidaProveedoresnc");
            command["P_Cuenta"] = xrefere;
            command["P_Referencia"] = referencia;
            command["P_Concepto"] = concepto;
            command["P_Importe"] = Importe;
            command["P_Tipoasiento"] = tipoasiento;
            command["P_idcomprobante"] = idsolicitud;
            command["P_Usuario"] = idUsuario;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                SqlHelper.ExecuteNonQuery(transaction, command);
                transaction.Commit();
            }
            return null;
        }

        /// <summary>
        /// Returns the comprobantes.tablacancelados result set; the command takes no parameters.
        /// </summary>
        public static DataSet Obtenercanceladosracimo(DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("comprobantes.tablacancelados");
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Returns detail rows for one payment method, branch and date through
        /// Cajas.Obtenerdetallepormetodopago.
        /// </summary>
        public static DataSet Obtenerdetallepormetodopago(int xsucursal, DateTime xfecha,int idmetodopago, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Obtenerdetallepormetodopago");
            command["P_Metodopago"] = idmetodopago;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }
        /// <summary>
        /// Returns the fichas of a corte for a branch and date. As in the corte report above,
        /// P_IdUsuario is a fixed number in the code rather than passed in.
        /// </summary>
        public static DataSet Obtenerfichasporcorte(int xsucursal, DateTime xfecha, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Obtenerfichasporcorte");
            command["P_IdUsuario"] = 1163;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// The vaucher counterpart of Obtenerfichasporcorte, with the same fixed P_IdUsuario.
        /// </summary>
        public static DataSet Obtenervauchersporcorte(int xsucursal, DateTime xfecha, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.Obtenervauchersporcorte");
            command["P_IdUsuario"] = 1163;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Runs Cajas.realizarcorte for a branch, date and user and returns its result set. It goes
        /// through ExecuteDataset on a ConnectionWrapper, with no TransactionWrapper and no Commit.
        /// </summary>
        public static DataSet Realizarcorte(int xsucursal, DateTime xfecha, uint idusuario, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.realizarcorte");
            command["P_IdUsuario"] = idusuario;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Sends a status text and an identifier to comprobantes.ActualizarSatestatus and returns
        /// the result set. The argument named uui is the one sent as P_folio.
        /// </summary>
        public static DataSet comprobantes_ActualizarSatestatus(string xmensaje,string uui, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("comprobantes.ActualizarSatestatus");
            command["P_estatus"] = xmensaje;
            command["P_folio"] = uui;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }
        /// <summary>
        /// Runs Cajas.autorizarcorte with the same three keys as Realizarcorte, also as a DataSet
        /// query without a transaction wrapper.
        /// </summary>
        public static DataSet Autorizarcorte(int xsucursal, DateTime xfecha, uint idusuario, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.autorizarcorte");
            command["P_IdUsuario"] = idusuario;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Sends vparam as P_autorizado for the provider expense póliza, keyed by the same date,
        /// account key and reference key that Obtenervisualizarpolizaprov reads.
        /// </summary>
        public static DataSet autorizapolizaprovegresos(DateTime fecha, string cuenta, string referencia, int vparam, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("poliza.actualizacontrolproveedoresEgresos");
            command["P_Fecha"] = fecha;
            command["P_Cuentaclave"] = cuenta;
            command["P_referenciaclave"] = referencia;
            command["P_autorizado"] = vparam;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }


        /// <summary>
        /// Same as above for the póliza keyed by idcomprobante, through
        /// poliza.actualizacontrolproveedoresEgresosnc.
        /// </summary>
        public static DataSet autorizapolizaprovegresosnc(int idcomprobante, int vparam, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("poliza.actualizacontrolproveedoresEgresosnc");
            command["P_idcomprobante"] = idcomprobante;
            command["P_autorizado"] = vparam;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }

        /// <summary>
        /// Runs Cajas.consultarrealizarcorte with the same three parameters as Realizarcorte and
        /// returns its result set.
        /// </summary>
        public static DataSet consultarRealizarcorte(int xsucursal, DateTime xfecha, uint idusuario, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.consultarrealizarcorte");
            command["P_IdUsuario"] = idusuario;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }
        /// <summary>
        /// Runs Cajas.consultarautorizarcorte with the same three parameters as Autorizarcorte and
        /// returns its result set.
        /// </summary>
        public static DataSet consultarAutorizarcorte(int xsucursal, DateTime xfecha, uint idusuario, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Cajas.consultarautorizarcorte");
            command["P_IdUsuario"] = idusuario;
            command["P_Fecha"] = xfecha;
            command["P_Idsucursal"] = xsucursal;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return SqlHelper.ExecuteDataset(connection, command);
            }
        }



        /// <summary>
        /// Returns the single unsigned value that Pagos.ComisionFacturada yields for a payment.
        /// GetUInt runs the command itself, with conexion passed on when given.
        /// </summary>
        public static uint VerificarComisionFactudada(uint idPago, DbConnection conexion=null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ComisionFacturada");
            command["P_IdPago"] = idPago;
            return command.GetUInt(Globales.ConnectionString, conexion);
        }


        /// <summary>
        /// Lists payments from a parameterless command through the shared reader, so cheque-method
        /// payments carry their cheques.
        /// </summary>
        public static Pagos ObtenerUltracreditosSinContrarecibo(DbConnection conexion=null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerUltracreditosSinContrarecibo");
            return Obtener(command, conexion);
        }

        /// <summary>
        /// Reads the payments of a contrarecibo as PagosEx through ObtenerEx, which attaches
        /// cheques to cheque-method payments.
        /// </summary>
        public static PagosEx ObtenerPagosPorContrarecibo(uint idContrarecibo, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.ObtenerPagosPorContrarecibo");
            command["P_IdContrarecibo"] = idContrarecibo;
            return ObtenerEx(command, conexion);
        }

        /// <summary>
        /// Returns the single unsigned value that Pagos.PagoEnContrarecibo yields for a payment, in
        /// the same way as VerificarComisionFactudada.
        /// </summary>
        public static uint VerificarPagoEnContrarecibo(uint idPago, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("Pagos.PagoEnContrarecibo");
            command["P_IdPago"] = idPago;
            return command.GetUInt(Globales.ConnectionString, conexion);
        }

        /// <summary>
        /// Loads a PagoCredito by id through GetEntity. The as cast turns a null or non-PagoCredito
        /// result into null, which is what CancelarCredito returns on a miss.
        /// </summary>
        public static PagoCredito ObtenerCredito(uint idPago, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorId");
            command["P_Id"] = idPago;
            return command.GetEntity(Globales.ConnectionString, typeof(PagoCredito), conexion) as PagoCredito;
        }

        /// <summary>
        /// Same as ObtenerCredito(uint), but keyed by the id of the ordinary payment sent as
        /// P_IdPago.
        /// </summary>
        public static PagoCredito ObtenerCreditoPorCobranza(uint idPago, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorPagoCobranza");
            command["P_IdPago"] = idPago;
            return command.GetEntity(Globales.ConnectionString, typeof(PagoCredito), conexion) as PagoCredito;
        }
       
        /// <summary>
        /// Loads the Ordennuevocredito for a solicitud through GetEntity, with the same cast to
        /// null on a missing or mismatched result.
        /// </summary>
        public static Ordennuevocredito Obtenerordennuevocredito(string solicitud, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.Obtenernuevocredito");
            command["P_solicitud"] = solicitud;
            Ordennuevocredito lo = command.GetEntity(Globales.ConnectionString, typeof(Ordennuevocredito), conexion) as Ordennuevocredito;
            return command.GetEntity(Globales.ConnectionString, typeof(Ordennuevocredito), conexion) as Ordennuevocredito;
        }
        /// <summary>
        /// Same entity looked up by client id instead of by solicitud.
        /// </summary>
        public static Ordennuevocredito Obtenerordennuevocreditoporcliente(uint idcliente, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.Obtenernuevocreditoporcliente");
            command["P_idcliente"] = idcliente;
            return command.GetEntity(Globales.ConnectionString, typeof(Ordennuevocredito), conexion) as Ordennuevocredito;
        }

        /// <summary>
        /// Looks up a credit payment by solicitud and reference. ObtenerCreditoPorReferencia runs
        /// the same command but fills an existing instance.
        /// </summary>
        public static PagoCredito ObtenerCredito(string solicitud, string referencia, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorReferencia");
            command["P_Solicitud"] = solicitud;
            command["P_Referencia"] = referencia;
            return command.GetEntity(Globales.ConnectionString, typeof(PagoCredito), conexion) as PagoCredito;
        }


        /// <summary>
        /// Refreshes an existing PagoCredito in place by its Id through Execute and returns whether
        /// that succeeded. GuardarCredito uses it to reload after saving.
        /// </summary>
        public static bool ObtenerCredito(PagoCredito registro, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorId");
            command["P_Id"] = registro.Id;
            return command.Execute(Globales.ConnectionString,registro, conexion);
        }

        /// <summary>
        /// Sends registro.ReferenciaCredito as P_Solicitud and registro.Referencia as P_Referencia,
        /// then fills registro in place.
        /// </summary>
        public static bool ObtenerCreditoPorReferencia(PagoCredito registro, DbConnection conexion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorReferencia");
            command["P_Solicitud"] = registro.ReferenciaCredito;
            command["P_Referencia"] = registro.Referencia;
            return command.Execute(Globales.ConnectionString, registro, conexion);
        }

        public static PagosCreditos ObtenerCreditos(uint idCreditoCliente
        , DateTime fechaPagoInicial
        , DateTime fechaPagoFinal
        , DateTime fechaVencimientoInicial
        , DateTime fechaVencimientoFinal
        , StatusPagoCredito status = StatusPagoCredito.Todos
        , DbConnection conexion = null
        )
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.Obtener");
            command["P_IdCreditoCliente"] = idCreditoCliente;
            command["P_FechaPagoInicial"] = fechaPagoInicial;
            command["P_FechaPagoFinal"] = fechaPagoFinal;
            command["P_FechaVencimientoInicial"] = fechaVencimientoInicial;
            command["P_FechaVencimientoFinal"] = fechaVencimientoFinal;
            command["P_CveStatus"] = StatusPagoCreditoHelper.ToString(status);
            return command.GetCollection(Globales.ConnectionString, typeof(PagosCreditos), conexion) as PagosCreditos;
        }
        /// <summary>
        /// Loads a sale's credit payments and, for each one, the ordinary payments tied to it
        /// through ObtenerPorPagoUltracredito, all on connection.Connection. So n credit payments
        /// cost n + 1 list queries. Example: two credit payments trigger one credit query and two
        /// payment-list queries, and each of those may add its own method and cheque lookups.
        /// </summary>
        public static PagosCreditos ObtenerCreditosPorVenta(uint idVenta
        , StatusPagoCredito statusCredito = StatusPagoCredito.Todos
        , DbConnection conexion = null
        )
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.ObtenerPorVenta");
            command["P_IdVenta"] = idVenta;
            command["P_CveStatus"] = StatusPagoCreditoHelper.ToString(statusCredito);
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                DbConnection conexionPago = connection.Connection;

                PagosCreditos registros = command.GetCollection(connection, typeof(PagosCreditos)) as PagosCreditos;
                
                foreach (PagoCredito pago in registros)
                {
                    // Each credit payment's Pagos property is replaced with the list read for its
                    // Id.
                    pago.Pagos = ObtenerPorPagoUltracredito(pago.Id, conexionPago);
                }
                return registros;
            }
        }
        /// <summary>
        /// Returns the CesionCliente that CreditoRealClientes.ObtenerPorVenta yields for a sale,
        /// cast with as, so a missing or mismatched result is null.
        /// </summary>
        public static CesionCliente ObtenerCreditosrealPorVenta(uint idVenta
        , StatusPagoCredito statusCredito = StatusPagoCredito.Todos
        , DbConnection conexion = null
        )
        {
            Command command = CommandsHelper.GetCommand("CreditoRealClientes.ObtenerPorVenta");
            command["P_IdVenta"] = idVenta;
            using (ConnectionWrapper connection = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                return command.GetEntity(Globales.ConnectionString, typeof(CesionCliente), conexion) as CesionCliente;
            }
        }
        /// <summary>
        /// Saves a PagoCredito, sending Id, client credit, reference, due date, parcialidad, type
        /// and status, with ModificadoPor as the user. As in InsertarPago, the value under P_Id
        /// after execution is the saved id. A non-zero value is written back to registro.Id, and
        /// the instance is reloaded in place before Commit; zero leaves registro as it was and
        /// returns false.
        /// </summary>
        public static bool GuardarCredito(PagoCredito registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.Guardar");
            command["P_Id"] = registro.Id;
            command["P_IdCreditoCliente"] = registro.IdCreditoCliente;
            command["P_Referencia"] = registro.Referencia;
            command["P_FechaVencimiento"] = registro.FechaVencimiento;
            command["P_Parcialidad"] = registro.Parcialidad;
            command["P_CveTipo"] = TipoPagoCreditoHelper.ToString(registro.TipoCredito);
            command["P_CveStatus"] = StatusPagoCreditoHelper.ToString(registro.Status);
            command["P_Usuario"] = registro.ModificadoPor;

            bool resultado = false;

            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                uint idGenerado = command.GetUInt(transaction, "P_Id");
                if (idGenerado != 0)
                {
                    registro.Id = idGenerado;
                    resultado = ObtenerCredito(registro, transaction.Connection);
                }

                transaction.Commit();
            }
            return resultado;
        }

        /// <summary>
        /// Marks one credit payment through PagosUltraCreditos.MarcarEnviado and returns
        /// TryCommit's result.
        /// </summary>
        public static bool MarcarCreditoEnviado(uint idPago, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.MarcarEnviado");
            command["P_IdPago"] = idPago;
            command["P_Usuario"] = idUsuario;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }


        /// <summary>
        /// Links an ordinary payment to a credit payment. ajustarSaldo is sent as a bool, and no
        /// balance logic runs in this method.
        /// </summary>
        public static bool AsignarPagoCobranzaACredito(uint idPago
            , uint idPagoCredito
            , bool ajustarSaldo
            , uint idUsuario
            , DbConnection conexion = null
            , DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.AsignarPago");
            command["P_IdPago"] = idPago;
            command["P_IdPagoCredito"] = idPagoCredito;
            command["P_AjustarSaldo"] = ajustarSaldo;
            command["P_Usuario"] = idUsuario;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }

        /// <summary>
        /// Counterpart of AsignarPagoCobranzaACredito that removes the link, without the
        /// ajustarSaldo flag.
        /// </summary>
        public static bool EliminarPagoCobranzaDeCredito(uint idPago
            , uint idPagoCredito
            , uint idUsuario
            , DbConnection conexion = null
            , DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.EliminarPago");
            command["P_IdPago"] = idPago;
            command["P_IdPagoCredito"] = idPagoCredito;
            command["P_Usuario"] = idUsuario;
            return (command.TryCommit(Globales.ConnectionString, conexion, transaccion));
        }
        /// <summary>
        /// Cancels a credit payment with observations. As in Cancelar, the reread through
        /// ObtenerCredito happens only when TryCommit succeeds, so a failure returns null, and
        /// Commit is still called.
        /// </summary>
        public static PagoCredito CancelarCredito(uint idPago, string observaciones, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command command = CommandsHelper.GetCommand("PagosUltraCreditos.Cancelar");
            command["P_IdPago"] = idPago;
            command["P_Observaciones"] = observaciones;
            command["P_Usuario"] = idUsuario;
            PagoCredito registro = null;
            using (TransactionWrapper transaction = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                if (command.TryCommit(transaction))
                    registro = ObtenerCredito(idPago, transaction.Connection);
                transaction.Commit();
            }
            return registro;

        }

    }

}
