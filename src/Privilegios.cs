/*
 * Holds the permission keys used by callers and checks them in the database for the employee in
 * session. ValidarPermiso takes the session employee's id and runs the Empleados.TienePermiso
 * command with that id and the key. It then either throws or returns the id.
 */
using Evlatia.DataLibrary.Configuration;
using Zeion.Data.Commands;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary
{
	/// <summary>
	/// Permisos de los empleados y su validación
	/// </summary>
	public class Privilegios
	{
		public const string PERMISO_AUDITORIA_GENERAR_SALDOAFAVOR = "AUDITORIA_GENERAR_SALDOAFAVOR";
		public const string PERMISO_CAJA_ABRIR = "CAJA_ABRIR";
		public const string PERMISO_CAJA_ALTAFICHA = "CAJA_ALTAFICHA";
		public const string PERMISO_CAJA_APLICAR_PAGOS = "CAJA_APLICAR_PAGOS";
		public const string PERMISO_CAJA_CANCELAR_PAGOS = "CAJA_CANCELAR_PAGOS";
		public const string PERMISO_CAJA_CANCELAR_PAGOS_APLICADOS = "CAJA_CANCELAR_PAGOS_APLICADOS";
		public const string PERMISO_CAJA_CONTRARECIBO_ULTRACREDITOS = "CAJA_CONTRARECIBO_ULTRACREDITOS";
		public const string PERMISO_CAJA_CORREGIR_PAGOS = "CAJA_CORREGIR_PAGOS";
		public const string PERMISO_CAJA_FACTURAR_COMISIONES = "CAJA_FACTURAR_COMISIONES";
		public const string PERMISO_CAJA_GENERAR_NOTAS_CREDITO = "CAJA_GENERAR_NOTAS_CREDITO";
		public const string PERMISO_CAJA_MODIFICACIONMETODOSPAGO = "CAJA_MODIFICACIONMETODOSPAGO";
		/// <summary>
		/// The constant's name mixes case, but its value is the upper-case key CAJA_REALIZARCORTE
		/// like the others.
		/// </summary>
		public const string PERMISO_CAJA_Realizarcorte = "CAJA_REALIZARCORTE";
		public const string PERMISO_COBRANZA_AJUSTAR_IMPORTE_PAGOS = "COBRANZA_AJUSTAR_IMPORTE_PAGOS";
		public const string PERMISO_COBRANZA_CARGO_PAGOS_CREDITOS = "COBRANZA_CARGO_PAGOS_CREDITOS";
		public const string PERMISO_COBRANZA_CONSULTA_PAGOS_CREDITOS = "COBRANZA_CONSULTA_PAGOS_CREDITOS";
		public const string PERMISO_COBRANZA_ELIMINAR_COMISION = "COBRANZA_ELIMINAR_COMISION";

		/// <summary>
		/// Validar que el empleado en sesión tenga el permiso
		/// </summary>
		/// <param name="permiso">Clave del permiso</param>
		/// <param name="mensaje">Mensaje del rechazo (opcional)</param>
		/// <returns>Identificador del empleado autorizado</returns>
		public static uint ValidarPermiso(string permiso, string mensaje = null)
		{
			// The id is taken before the query so it can go both into the command and into the
			// rejection message.
			uint idEmpleado = BMPersonal.ObtenerIdEmpleadoEnSesion();

			Command commandToExecute = CommandsHelper.GetCommand("Empleados.TienePermiso");

			commandToExecute["P_IdEmpleado"] = idEmpleado;
			commandToExecute["P_CvePermiso"] = permiso;

			// A false answer throws ZeionException. With mensaje null the text is built here: for
			// example, employee 7 and "CAJA_ABRIR" give "El empleado 7 no tiene el permiso
			// CAJA_ABRIR.".
			if (!commandToExecute.GetBoolean(Globales.ConnectionString, null))
				throw new ZeionException(mensaje ?? string.Format("El empleado {0} no tiene el permiso {1}.", idEmpleado, permiso));

			// Only reached when the command answered true, so the returned id is the employee who
			// just passed the check.
			return idEmpleado;
		}
	}
}
