// Stand-in for the CrediErp SOAP service client of TorrevelFacturas (the credit service cannot be reached here):
// each call is recorded as one line in the output folder (Stubs.Salida) and answered with Estatus true;
// WSAddPago answers a new payment id, the number of the recorded line.
//
// Output layout (in the output folder), one tab-separated line per call, "campo=valor" after date and operation:
//   crediErp_pagos.log         WSAddPago: nIdPago, UsuarioNombre and every field of the Pago
//   crediErp_facturacion.log   wsInformacionFacturacion: UsuarioNombre and every field of the InformacionFacturacion
// The password (UsuarioClave) is never recorded. A call without header or input is answered Estatus false and not recorded.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Stubs;

namespace TorrevelFacturas.WebserviceCrediErp
{
	/// <summary>
	/// Cliente del servicio de CrediErp.
	/// </summary>
	public class WSEvlatiaCrediErpSoapClient
	{
		private static readonly object Candado = new object();

		/// <summary>
		/// Registra un pago aplicado a un crédito; responde Estatus true y el id del pago en CrediErp
		/// (consecutivo de los pagos registrados en la carpeta de salida).
		/// </summary>
		public wsPago WSAddPago(AuthHeader encabezado, Pago pago)
		{
			if (encabezado == null || pago == null)
				return new wsPago { Estatus = false };
			int id = Registrar("crediErp_pagos.log", n => Linea("WSAddPago", "nIdPago", n, "UsuarioNombre", encabezado.UsuarioNombre,
				"sRefCredito", pago.sRefCredito, "sSerie", pago.sSerie, "sFolio", pago.sFolio, "sFactura", pago.sFactura,
				"nImporte", pago.nImporte, "dFechaCobro", pago.dFechaCobro, "nIdTipoTransaccionPago", pago.nIdTipoTransaccionPago,
				"nIdTipoPago", pago.nIdTipoPago));
			return new wsPago { Estatus = true, nIdPago = id };
		}

		/// <summary>
		/// Registra la información de facturación de la venta de un prospecto; responde Estatus true.
		/// </summary>
		public WSInfoFacturacion wsInformacionFacturacion(AuthHeader encabezado, InformacionFacturacion informacion)
		{
			if (encabezado == null || informacion == null)
				return new WSInfoFacturacion { Estatus = false };
			Registrar("crediErp_facturacion.log", n => Linea("wsInformacionFacturacion", "UsuarioNombre", encabezado.UsuarioNombre,
				"nIdProspecto", informacion.nIdProspecto, "sSerie", informacion.sSerie, "sFolio", informacion.sFolio, "sReferenciaEvlatia", informacion.sReferenciaEvlatia));
			return new WSInfoFacturacion { Estatus = true };
		}

		/// <summary>
		/// Agrega al archivo la línea formada con su número (renglones ya registrados + 1) y devuelve ese número.
		/// El archivo se abre en exclusiva, así el número no se repite ni entre procesos.
		/// </summary>
		private static int Registrar(string archivo, Func<int, string> linea)
		{
			string ruta = Salida.Archivo(archivo);
			lock (Candado)
			{
				for (int intento = 0; ; intento++)
				{
					try
					{
						using (FileStream fs = new FileStream(ruta, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
						{
							int numero = 1;
							using (StreamReader lector = new StreamReader(fs, Encoding.UTF8, false, 4096, true))
								for (string l = lector.ReadLine(); l != null; l = lector.ReadLine())
									if (l.Length > 0) numero++;
							fs.Seek(0, SeekOrigin.End);
							using (StreamWriter escritor = new StreamWriter(fs, new UTF8Encoding(false)))
								escritor.WriteLine(linea(numero));
							return numero;
						}
					}
					catch (IOException) when (intento < 50)
					{
						Thread.Sleep(20);
					}
				}
			}
		}

		/// <summary>Línea: fecha, operación y pares campo=valor (valores invariantes, sin tabuladores ni saltos).</summary>
		private static string Linea(string operacion, params object[] pares)
		{
			StringBuilder s = new StringBuilder(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)).Append('\t').Append(operacion);
			for (int i = 0; i + 1 < pares.Length; i += 2)
			{
				string valor = pares[i + 1] is DateTime f ? f.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
					: Convert.ToString(pares[i + 1], CultureInfo.InvariantCulture) ?? string.Empty;
				s.Append('\t').Append(pares[i]).Append('=').Append(new string(valor.Select(c => char.IsControl(c) ? ' ' : c).ToArray()));
			}
			return s.ToString();
		}
	}

	/// <summary>Credenciales del servicio (encabezado SOAP).</summary>
	public class AuthHeader
	{
		/// <summary>Usuario del servicio.</summary>
		public string UsuarioNombre { get; set; }
		/// <summary>Clave del usuario.</summary>
		public string UsuarioClave { get; set; }
	}

	/// <summary>Solicitud de WSAddPago: encabezado y pago.</summary>
	public class WSAddPagoRequest
	{
		/// <summary>Credenciales.</summary>
		public AuthHeader AuthHeader { get; set; }
		/// <summary>Pago a registrar.</summary>
		public Pago Input { get; set; }
	}

	/// <summary>Pago de un crédito, tal como lo recibe CrediErp.</summary>
	public class Pago
	{
		/// <summary>Referencia (solicitud) del crédito.</summary>
		public string sRefCredito { get; set; }
		/// <summary>Serie del comprobante de la venta.</summary>
		public string sSerie { get; set; }
		/// <summary>Folio del comprobante de la venta.</summary>
		public string sFolio { get; set; }
		/// <summary>Factura (referencia del crédito).</summary>
		public string sFactura { get; set; }
		/// <summary>Importe cobrado.</summary>
		public decimal nImporte { get; set; }
		/// <summary>Fecha del cobro.</summary>
		public DateTime dFechaCobro { get; set; }
		/// <summary>Tipo de transacción del pago.</summary>
		public int nIdTipoTransaccionPago { get; set; }
		/// <summary>Tipo de pago (3 quebranto, 4 dación).</summary>
		public int nIdTipoPago { get; set; }
	}

	/// <summary>Respuesta de WSAddPago.</summary>
	public class wsPago
	{
		/// <summary>Indica si el pago se registró.</summary>
		public bool Estatus { get; set; }
		/// <summary>Id del pago en CrediErp.</summary>
		public int nIdPago { get; set; }
	}

	/// <summary>Solicitud de wsInformacionFacturacion: encabezado e información.</summary>
	public class wsInformacionFacturacionRequest
	{
		/// <summary>Credenciales.</summary>
		public AuthHeader AuthHeader { get; set; }
		/// <summary>Información de facturación.</summary>
		public InformacionFacturacion Input { get; set; }
	}

	/// <summary>Factura de la venta de un prospecto de CrediErp.</summary>
	public class InformacionFacturacion
	{
		/// <summary>Id del prospecto en CrediErp.</summary>
		public int nIdProspecto { get; set; }
		/// <summary>Folio de la factura.</summary>
		public string sFolio { get; set; }
		/// <summary>Serie de la factura.</summary>
		public string sSerie { get; set; }
		/// <summary>Referencia del crédito en Evlatia (solicitud).</summary>
		public string sReferenciaEvlatia { get; set; }
	}

	/// <summary>Respuesta de wsInformacionFacturacion.</summary>
	public class WSInfoFacturacion
	{
		/// <summary>Indica si la información se registró.</summary>
		public bool Estatus { get; set; }
	}

	/// <summary>Cliente de CrediErp (el código sólo lo instancia).</summary>
	public class ClientesCrediErp
	{
	}
}
