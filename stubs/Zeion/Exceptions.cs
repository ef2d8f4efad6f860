// Stand-in for the Zeion data framework (not available): the exception of the business rules,
// and the namespaces the code imports without using a type of them.
using System;

namespace Zeion.Exceptions
{
	/// <summary>
	/// Error de una regla de negocio; el mensaje se forma con string.Format.
	/// </summary>
	public class ZeionException : Exception
	{
		/// <summary>
		/// Error con el mensaje dado.
		/// </summary>
		public ZeionException(string message) : base(message)
		{
		}

		/// <summary>
		/// Error con el mensaje formado por los argumentos.
		/// </summary>
		public ZeionException(string format, params object[] args) : base(string.Format(format, args))
		{
		}
	}
}

namespace Zeion.Log
{
	internal static class Espacio
	{
	}
}

namespace Zeion.Entities
{
	internal static class Espacio
	{
	}
}
