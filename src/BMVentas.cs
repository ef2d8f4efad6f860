using Evlatia.DataLibrary.Data;
using Evlatia.Entities;

namespace Evlatia.DataLibrary
{
	/// <summary>
	/// Capa de lógica de negocio de las ventas
	/// </summary>
	public class BMVentas
	{
		/// <summary>
		/// Obtener una venta (sin sus renglones)
		/// </summary>
		/// <param name="idVenta">Identificador</param>
		/// <returns>Entidad obtenida; null si no existe</returns>
		public static Venta ObtenerVenta(uint idVenta)
		{
			return DAVentas.ObtenerVenta(idVenta, false);
		}
	}
}
