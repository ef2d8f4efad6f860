using System;
using Evlatia.DataLibrary.Seguridad;
using Xunit;
using Zeion.Exceptions;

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

		/// <summary>
		/// Mensaje de la ZeionException que lanza la acción.
		/// </summary>
		protected static string Error(Action accion)
		{
			return Assert.Throws<ZeionException>(accion).Message;
		}
	}
}
