using Evlatia.DataLibrary.Data;
using Evlatia.Entities;

namespace Evlatia.DataLibrary
{
	/// <summary>
	/// Capa de lógica de negocio de las sucursales
	/// </summary>
	public class BMSucursales
	{
		/// <summary>
		/// Obtener una sucursal
		/// </summary>
		/// <param name="idSucursal">Identificador</param>
		/// <returns>Entidad obtenida; null si no existe</returns>
		public static Sucursal ObtenerSucursal(uint idSucursal)
		{
			return DASucursales.ObtenerSucursal(idSucursal);
		}
	}
}
