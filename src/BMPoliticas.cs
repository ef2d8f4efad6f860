using Evlatia.DataLibrary.Data;
using Evlatia.Entities;

namespace Evlatia.DataLibrary
{
	/// <summary>
	/// Capa de lógica de negocio de las políticas de crédito
	/// </summary>
	public class BMPoliticas
	{
		/// <summary>
		/// Obtener un plazo
		/// </summary>
		/// <param name="idPlazo">Identificador</param>
		/// <returns>Entidad obtenida; null si no existe</returns>
		public static Plazo ObtenerPlazo(uint idPlazo)
		{
			return DAPoliticasCredito.ObtenerPlazo(idPlazo);
		}
	}
}
