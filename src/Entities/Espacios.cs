namespace Evlatia.Entities.Communication
{
	/// <summary>Marca el espacio de nombres (lo importa el código; no tiene tipos en uso).</summary>
	public static class EspacioComunicacion { }
}

namespace Evlatia.Entities.Control
{
	/// <summary>Marca el espacio de nombres (lo importa el código; no tiene tipos en uso).</summary>
	public static class EspacioControl { }
}

namespace Evlatia.Entities.Security
{
	/// <summary>Marca el espacio de nombres (lo importa el código; no tiene tipos en uso).</summary>
	public static class EspacioSeguridad { }
}
