using System;

namespace Evlatia.DataLibrary.Configuration
{
	/// <summary>
	/// Configuración global de la librería.
	/// </summary>
	public static class Globales
	{
		/// <summary>
		/// Cadena de conexión: la variable de ambiente EVLATIA_CONNECTION, o la base local evlatia.
		/// </summary>
		public static string ConnectionString { get; set; } = Environment.GetEnvironmentVariable("EVLATIA_CONNECTION") ?? "Server=localhost;Database=evlatia;User ID=evlatia;Password=evlatia";

		/// <summary>
		/// Usuario del servicio de CrediErp: la variable de ambiente EVLATIA_CREDIERP_USUARIO.
		/// </summary>
		public static string CrediErpUsuario { get; set; } = Environment.GetEnvironmentVariable("EVLATIA_CREDIERP_USUARIO");

		/// <summary>
		/// Clave del usuario del servicio de CrediErp: la variable de ambiente EVLATIA_CREDIERP_CLAVE.
		/// </summary>
		public static string CrediErpClave { get; set; } = Environment.GetEnvironmentVariable("EVLATIA_CREDIERP_CLAVE");

		/// <summary>
		/// Artículo del concepto de cargo adicional (y pago mensual) de Ultracrédito.
		/// </summary>
		public static uint ArticuloUltracreditoCargoAdicional { get; set; } = 1;

		/// <summary>
		/// Artículo de la venta con que se facturan las comisiones por cuenta de terceros.
		/// </summary>
		public static uint ArticuloCobroComisiones { get; set; } = 2;

		/// <summary>
		/// Si se cobra la comisión de los pagos de Ultracrédito.
		/// </summary>
		public static bool CobrarComisionUltracredito { get; set; } = true;

		/// <summary>
		/// Valor inicial de CobrarComision de un crédito de cliente nuevo.
		/// </summary>
		public static bool GenerarCobrarComisionUltracredito { get; set; } = true;

		/// <summary>
		/// Valor inicial de CobrarRecargo de un crédito de cliente nuevo.
		/// </summary>
		public static bool GenerarCobrarRecargoUltracredito { get; set; } = true;

		/// <summary>
		/// Excedente sobre la parcialidad arriba del cual ajustar el saldo requiere permiso.
		/// </summary>
		public static decimal PagosUltracreditoLimiteAjusteImporte { get; set; } = 100m;

		/// <summary>
		/// Política de crédito de la venta con que se facturan las comisiones.
		/// </summary>
		public static uint PoliticaFacturacionComisiones { get; set; } = 1;

		/// <summary>
		/// Serie de las notas de crédito capturadas sin serie.
		/// </summary>
		public static string SerieNotasCredito { get; set; } = "NC";
	}
}
