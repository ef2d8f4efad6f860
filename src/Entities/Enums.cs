namespace Evlatia.Entities
{
	/// <summary>Estado general de un registro.</summary>
	public enum Status
	{
		[Clave("ACT")] Activo,
		[Clave("NUE")] Nuevo,
		[Clave("CAN")] Cancelado,
		[Clave("COM")] COMPLETED
	}

	/// <summary>Indicador sí/no.</summary>
	public enum Logical
	{
		[Clave("N")] No,
		[Clave("S")] Si
	}

	/// <summary>Tipo de comprobante.</summary>
	public enum TipoComprobante
	{
		[Clave("NIN")] Ninguno,
		[Clave("TOD")] Todos,
		[Clave("FAC")] Factura,
		[Clave("REM")] Remision,
		[Clave("ING")] Ingreso,
		[Clave("EGR")] Egreso,
		[Clave("NCR")] NotaCredito,
		[Clave("VEN")] Venta,
		[Clave("PPA")] PagoParcial,
		[Clave("CFD")] CFDI,
		[Clave("CPG")] CFDIPagosv3,
		[Clave("CNC")] CFDINotaCreditoCartera
	}

	/// <summary>Origen de un comprobante.</summary>
	public enum OrigenComprobante
	{
		[Clave("NIN")] Ninguno,
		[Clave("TOD")] Todos,
		[Clave("VEN")] Venta,
		[Clave("ULT")] Ultracredito,
		[Clave("UCA")] Ultracredito_Cargo_Adicional,
		[Clave("PAG")] Pago,
		[Clave("PAU")] PagoAutorizado,
		[Clave("DEV")] Devolucion,
		[Clave("ABO")] Abono,
		[Clave("SIS")] Sistema,
		[Clave("EX1")] Externo1,
		[Clave("CAJ")] Caja
	}

	/// <summary>Estado de un comprobante.</summary>
	public enum StatusComprobante
	{
		[Clave("NIN")] Ninguno,
		[Clave("TOD")] Todos,
		[Clave("GEN")] Generada,
		[Clave("EMI")] Emitido,
		[Clave("ACE")] Aceptado,
		[Clave("PAG")] PAGADO,
		[Clave("CAN")] Cancelado
	}

	/// <summary>Estado de un pago.</summary>
	public enum StatusPago
	{
		[Clave("TOD")] Todos,
		[Clave("INI")] Inicial,
		[Clave("GEN")] Generado,
		[Clave("PEN")] Pendiente,
		[Clave("AUT")] Autorizado,
		[Clave("PAR")] Parcial,
		[Clave("ENC")] ENCURSO,
		[Clave("PRO")] Procesando,
		[Clave("APL")] Aplicado,
		[Clave("PAG")] Pagado,
		[Clave("FIN")] Finalizado,
		[Clave("DEV")] Devolucion,
		[Clave("CAN")] Cancelado,
		[Clave("CSO")] CanceladoSolicitud
	}

	/// <summary>Tipo de pago. El orden numérico importa: entre pagos de la misma fecha se aplica primero el de valor mayor.</summary>
	public enum TipoPago
	{
		[Clave("CON")] Contado,
		[Clave("CRE")] Credito,
		[Clave("PAG")] PAGO,
		[Clave("PAR")] Parcial,
		[Clave("PUE")] Pago_PUE,
		[Clave("PPD")] Pago_PPD,
		[Clave("MEN")] PagoMensual,
		[Clave("VEN")] Ventanilla,
		[Clave("LIQ")] Liquidacion,
		[Clave("DEV")] Devolucion,
		[Clave("CAP")] PagoCapital,
		[Clave("ULT")] PagoUltracredito,
		[Clave("COM")] PagoComision,
		[Clave("CEU")] PagoCargoExtraUltracredito
	}

	/// <summary>Origen del precio de un renglón.</summary>
	public enum OrigenPrecio
	{
		[Clave("MAN")] Manual,
		[Clave("ESP")] PrecioEspecial,
		[Clave("MOR")] Moratorios
	}

	/// <summary>Tipo de artículo de un renglón.</summary>
	public enum TipoArticulo
	{
		[Clave("ELE")] Electronico,
		[Clave("REF")] Refaccion,
		[Clave("SER")] ServicioVenta
	}

	/// <summary>Estado de una parcialidad de crédito.</summary>
	public enum StatusPagoCredito
	{
		[Clave("TOD")] Todos,
		[Clave("PRO")] Programado,
		[Clave("ENV")] Enviado,
		[Clave("CAN")] Cancelado
	}

	/// <summary>Tipo de parcialidad de crédito.</summary>
	public enum TipoPagoCredito
	{
		[Clave("PAR")] Parcialidad,
		[Clave("SEC")] Secuencia
	}

	/// <summary>Tipo de cesión de crédito de un cliente.</summary>
	public enum TipoCreditoRealCliente
	{
		[Clave("UC1")] Ultracred1,
		[Clave("PAR")] Parcial
	}

	/// <summary>Origen de un saldo a favor.</summary>
	public enum TipoOrigenSaldoAFavor
	{
		[Clave("NCR")] NotaDeCredito,
		[Clave("NCP")] NOTA_DE_CREDITO_PROCESADA,
		[Clave("NCC")] NotaCreditoCartera,
		[Clave("ORS")] OrdenServicio
	}

	/// <summary>Estado de una venta.</summary>
	public enum StatusVenta
	{
		[Clave("AUT")] Autorizada,
		[Clave("PAG")] Pagada,
		[Clave("CAN")] Cancelada
	}

	/// <summary>Tipo de venta.</summary>
	public enum TipoVenta
	{
		[Clave("APA")] Apartado,
		[Clave("FIN")] Financiamiento
	}

	/// <summary>Tipo de entrega de un renglón de venta.</summary>
	public enum TipoEntrega
	{
		[Clave("INM")] Inmediata
	}

	/// <summary>Unidad de un plazo.</summary>
	public enum TipoPlazo
	{
		[Clave("DIA")] Dia,
		[Clave("SEM")] Semana,
		[Clave("MES")] Mes,
		[Clave("ANI")] Anio
	}

	/// <summary>Estado de una caja.</summary>
	public enum StatusCaja
	{
		[Clave("ABI")] Abierta
	}

	/// <summary>Tipo de contrarecibo.</summary>
	public enum TipoContrarecibo
	{
		[Clave("ULT")] Ultracredito
	}
}
