namespace Evlatia.DataLibrary.Seguridad
{
	/// <summary>
	/// Sesión del empleado que usa la caja; el programa que llama la asigna al firmarse.
	/// </summary>
	public static class Sesion
	{
		/// <summary>
		/// Identificador del empleado firmado; 0 sin sesión.
		/// </summary>
		public static uint IdEmpleado { get; set; }
	}
}
