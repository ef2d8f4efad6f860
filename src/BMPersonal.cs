using Evlatia.DataLibrary.Seguridad;

namespace Evlatia.DataLibrary
{
	/// <summary>
	/// Capa de lógica de negocio del personal
	/// </summary>
	public class BMPersonal
	{
		/// <summary>
		/// Obtener el empleado en sesión
		/// </summary>
		/// <returns>Identificador del empleado firmado</returns>
		public static uint ObtenerIdEmpleadoEnSesion()
		{
			return Sesion.IdEmpleado;
		}
	}
}
