using Evlatia.DataLibrary.Seguridad;
using Xunit;

// The session is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Firma al administrador del catálogo (empleado 1, con todos los permisos) antes de cada prueba.
	/// </summary>
	public abstract class ConSesion
	{
		protected ConSesion()
		{
			Sesion.IdEmpleado = 1;
		}
	}
}
