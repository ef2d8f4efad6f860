namespace Evlatia.Entities
{
	/// <summary>Clave de texto de <see cref="Status"/> para la base de datos.</summary>
	public static class StatusHelper
	{
		public static string ToString(Status valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="Logical"/> para la base de datos.</summary>
	public static class LogicalHelper
	{
		public static string ToString(Logical valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="TipoComprobante"/> para la base de datos.</summary>
	public static class TipoComprobanteHelper
	{
		public static string ToString(TipoComprobante valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="OrigenComprobante"/> para la base de datos.</summary>
	public static class OrigenComprobanteHelper
	{
		public static string ToString(OrigenComprobante valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="StatusComprobante"/> para la base de datos.</summary>
	public static class StatusComprobanteHelper
	{
		public static string ToString(StatusComprobante valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="StatusPago"/> para la base de datos.</summary>
	public static class StatusPagoHelper
	{
		public static string ToString(StatusPago valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="TipoPago"/> para la base de datos.</summary>
	public static class TipoPagoHelper
	{
		public static string ToString(TipoPago valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="StatusPagoCredito"/> para la base de datos.</summary>
	public static class StatusPagoCreditoHelper
	{
		public static string ToString(StatusPagoCredito valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="TipoPagoCredito"/> para la base de datos.</summary>
	public static class TipoPagoCreditoHelper
	{
		public static string ToString(TipoPagoCredito valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="TipoOrigenSaldoAFavor"/> para la base de datos.</summary>
	public static class TipoOrigenSaldoAFavorHelper
	{
		public static string ToString(TipoOrigenSaldoAFavor valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="StatusCaja"/> para la base de datos.</summary>
	public static class StatusCajaHelper
	{
		public static string ToString(StatusCaja valor) { return Claves.Obtener(valor); }
	}

	/// <summary>Clave de texto de <see cref="TipoContrarecibo"/> para la base de datos.</summary>
	public static class TipoContrareciboHelper
	{
		public static string ToString(TipoContrarecibo valor) { return Claves.Obtener(valor); }
	}
}
