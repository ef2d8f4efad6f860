// Stand-in for the CFDI generation and PAC stamping library ApalachesFacturas (not available here, and the PAC,
// the SMTP server and the SAT cannot be reached): FACTURAdatos writes the comprobante as XML into the output
// folder (Stubs.Salida) and, when emitting, stamps it with a new UUID; mandarcorreo drops the mail into a pickup
// folder; CANCELARTIMBREconsulta answers from the stamped files.
//
// Output layout (in the output folder):
//   <cfdi|ticket>_<Serie><Folio>_<Id>_previa.xml   preview (emitir = false), no stamp
//   <cfdi|ticket>_<Serie><Folio>_<UUID>.xml        stamped comprobante (Complemento/TimbreFiscalDigital@UUID)
//   <cfdi|ticket>_<Serie><Folio>_<UUID>.pdf        plain text rendering of the same data (only a .pdf name)
//   correo/*.eml                                    mails written by mandarcorreo
// Status codes of CANCELARTIMBREconsulta (timbrecancelado.codigo):
//   "201"  a stamped XML with that UUID exists: the SAT knows it (vigente)
//   "205"  no stamped XML holds that UUID (or the text is not a UUID): unknown to the SAT
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using Evlatia.Entities;
using Stubs;

namespace ApalachesFacturas.generacionfactura
{
#pragma warning disable CS8981
	/// <summary>
	/// Generación, timbrado, envío y consulta de comprobantes fiscales (CFDI).
	/// </summary>
	public static class clscfd
#pragma warning restore CS8981
	{
		/// <summary>Código de consulta: el UUID está timbrado (vigente).</summary>
		private const string CodigoVigente = "201";
		/// <summary>Código de consulta: no hay comprobante timbrado con ese UUID.</summary>
		private const string CodigoNoEncontrado = "205";

		/// <summary>
		/// Genera el XML del comprobante en la carpeta de salida. Sin <paramref name="emitir"/> es una vista previa:
		/// devuelve el mismo comprobante con NombreXML del archivo de vista previa y sin timbre nuevo.
		/// Con <paramref name="emitir"/> lo timbra (UUID nuevo, fecha de timbrado) y devuelve el comprobante con
		/// Timbre, NombreXML y NombrePDF. <paramref name="ticket"/> sólo cambia el nombre y la clase del documento.
		/// </summary>
		/// <returns>El mismo comprobante con los datos de la emisión; null si no se recibió comprobante.</returns>
		public static EmisionComprobante FACTURAdatos(EmisionComprobante comprobante, bool emitir, bool ticket)
		{
			if (comprobante == null)
				return null;
			string nombre = (ticket ? "ticket_" : "cfdi_") + Salida.Limpio(comprobante.Serie) + comprobante.Folio;
			if (!emitir)
			{
				string previa = Salida.Archivo(nombre + "_" + comprobante.Id + "_previa.xml");
				Documento(comprobante, ticket, null).Save(previa);
				comprobante.NombreXML = previa;
				return comprobante;
			}

			DateTime ahora = DateTime.Now;
			Timbre timbre = new Timbre
			{
				IdComprobante = comprobante.Id,
				UUID = Guid.NewGuid().ToString().ToUpper(),
				// Al segundo, como FechaTimbrado del CFDI.
				Fecha = new DateTime(ahora.Ticks - ahora.Ticks % TimeSpan.TicksPerSecond, ahora.Kind),
				Status = Status.Activo
			};
			string xml = Salida.Archivo(nombre + "_" + timbre.UUID + ".xml");
			string pdf = Path.ChangeExtension(xml, ".pdf");
			Documento(comprobante, ticket, timbre).Save(xml);
			File.WriteAllText(pdf, Texto(comprobante, ticket, timbre), new UTF8Encoding(false));
			comprobante.Timbre = timbre;
			comprobante.NombreXML = xml;
			comprobante.NombrePDF = pdf;
			return comprobante;
		}

		/// <summary>
		/// Envía el comprobante (PDF y XML, los que existan) a los destinatarios separados por ',' o ';'.
		/// El correo se deja en la carpeta "correo" de la salida; nunca se manda al servidor indicado.
		/// Sin destinatarios válidos no se envía nada.
		/// </summary>
		public static void mandarcorreo(string remitente, string destinatarios, string servidorSmtp, string usuario, string clave,
			string pdf, string xml, string razonSocial, string serieFolio, string fechaTimbre, decimal importe)
		{
			// servidorSmtp, usuario y clave se ignoran: el servidor SMTP real no es alcanzable desde aquí.
			List<MailAddress> para = (destinatarios ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(d => MailAddress.TryCreate(d.Trim(), out MailAddress a) ? a : null).Where(a => a != null).ToList();
			if (para.Count == 0)
				return;
			using (MailMessage mensaje = new MailMessage())
			{
				mensaje.From = new MailAddress(remitente);
				para.ForEach(mensaje.To.Add);
				mensaje.Subject = "Comprobante fiscal " + serieFolio;
				mensaje.Body = string.Format(CultureInfo.InvariantCulture,
					"Estimado cliente {0}:\r\n\r\nLe enviamos el comprobante {1}, timbrado el {2}, por un importe de ${3:N2}.\r\nSe adjuntan el PDF y el XML.\r\n",
					razonSocial, serieFolio, fechaTimbre, importe);
				foreach (string archivo in new[] { pdf, xml })
					if (!string.IsNullOrEmpty(archivo) && File.Exists(archivo))
						mensaje.Attachments.Add(new Attachment(archivo));
				using (SmtpClient smtp = new SmtpClient())
				{
					smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
					smtp.PickupDirectoryLocation = Salida.Subcarpeta("correo");
					smtp.Send(mensaje);
				}
			}
		}

		/// <summary>
		/// Consulta el estado de un timbre en los comprobantes timbrados de la carpeta de salida:
		/// "201" si existe un XML timbrado con ese UUID, "205" si no.
		/// </summary>
		/// <param name="uuid">Folio fiscal (UUID) del timbre.</param>
		/// <param name="rfc">RFC del comprobante; no interviene en la consulta.</param>
		/// <param name="importe">Importe del comprobante; no interviene en la consulta.</param>
		public static timbrecancelado CANCELARTIMBREconsulta(string uuid, string rfc, string importe)
		{
			string codigo = CodigoNoEncontrado;
			if (Guid.TryParse((uuid ?? string.Empty).Trim(), out Guid guid))
			{
				string buscado = guid.ToString().ToUpper();
				foreach (string archivo in Directory.EnumerateFiles(Salida.Carpeta, "*_" + buscado + ".xml"))
				{
					XElement tfd = XDocument.Load(archivo).Root?.Element("Complemento")?.Element("TimbreFiscalDigital");
					if (string.Equals((string)tfd?.Attribute("UUID"), buscado, StringComparison.OrdinalIgnoreCase))
					{
						codigo = CodigoVigente;
						break;
					}
				}
			}
			return new timbrecancelado { codigo = codigo };
		}

		/// <summary>XML del comprobante con sus datos; con timbre lleva el complemento del timbre fiscal.</summary>
		private static XDocument Documento(EmisionComprobante c, bool ticket, Timbre timbre)
		{
			return new XDocument(new XElement("Comprobante",
				A("Documento", ticket ? "Ticket" : "Factura"), A("Tipo", c.Tipo), A("Origen", c.Origen), A("Id", c.Id), A("IdVenta", c.IdVenta),
				A("Serie", c.Serie), A("Folio", c.Folio), A("Fecha", c.Fecha), A("Subtotal", c.Subtotal), A("Impuesto", c.Impuesto),
				A("Importe", c.Importe), A("FormaPago", c.FormaPago), A("FormaPagoClave", c.FormaPagoEnum), A("MetodoPago", c.MetodoPago),
				A("MetodoPagoNombre", c.MetodoPagoNombre), A("CondicionesPago", c.CondicionesPago), A("NumeroParcialidades", c.NumeroParcialidades),
				A("UsoCFDI", c.UsoCFDI), A("NombreUsoCFDI", c.NombreUsoCFDI),
				c.Relacionado == null || c.Relacionado.Count == 0 ? null : new XElement("CfdiRelacionados", A("TipoRelacion", c.TipoRelacion),
					c.Relacionado.Select(r => new XElement("CfdiRelacionado", A("UUID", r.Timbre?.UUID), A("Serie", r.Serie), A("Folio", r.Folio)))),
				new XElement("Emisor", A("Nombre", c.FacturacionDir?.Descripcion), Domicilio(c.FacturacionDir)),
				new XElement("Receptor", A("Rfc", c.RFC), A("Nombre", c.RazonSocial), Domicilio(c.Direccion)),
				new XElement("Conceptos", (c.Conceptos ?? new Conceptos()).Select(k => new XElement("Concepto",
					A("IdArticulo", k.IdArticulo), A("Cantidad", k.Cantidad), A("ImporteTotal", k.ImporteTotal), A("IVA", k.IVA)))),
				timbre == null ? null : new XElement("Complemento", new XElement("TimbreFiscalDigital",
					A("UUID", timbre.UUID), A("FechaTimbrado", timbre.Fecha.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture))))));
		}

		/// <summary>Domicilio de un lugar; null sin lugar.</summary>
		private static XElement Domicilio(Lugar l)
		{
			return l == null ? null : new XElement("Domicilio", A("Calle", l.Calle), A("NumeroExterior", l.NumeroExterior),
				A("NumeroInterior", l.NumeroInterior), A("Colonia", l.Colonia), A("Municipio", l.Municipio), A("Estado", l.Estado),
				A("CodigoPostal", l.CodigoPostal), A("Pais", l.Pais));
		}

		/// <summary>Atributo con el valor (formato XML invariante); null si no hay valor.</summary>
		private static XAttribute A(string nombre, object valor)
		{
			return valor == null ? null : new XAttribute(nombre, valor is Enum ? valor.ToString() : valor);
		}

		/// <summary>Representación en texto del comprobante timbrado (el "PDF" de este sustituto).</summary>
		private static string Texto(EmisionComprobante c, bool ticket, Timbre timbre)
		{
			CultureInfo ic = CultureInfo.InvariantCulture;
			StringBuilder t = new StringBuilder();
			t.AppendLine((ticket ? "TICKET " : "FACTURA ") + c.Tipo + " " + c.Serie + c.Folio);
			t.AppendLine("Fecha: " + c.Fecha.ToString("yyyy-MM-dd HH:mm:ss", ic));
			t.AppendLine("Emisor: " + c.FacturacionDir?.Descripcion);
			t.AppendLine("Receptor: " + c.RFC + " " + c.RazonSocial);
			foreach (Concepto k in c.Conceptos ?? new Conceptos())
				t.AppendLine(string.Format(ic, "  Artículo {0}  Cantidad {1}  Importe {2:N2}  IVA {3:N2}", k.IdArticulo, k.Cantidad, k.ImporteTotal, k.IVA));
			t.AppendLine(string.Format(ic, "Subtotal {0:N2}  Impuesto {1:N2}  Importe {2:N2}", c.Subtotal, c.Impuesto, c.Importe));
			t.AppendLine("Forma de pago: " + c.FormaPago + "  Método de pago: " + c.MetodoPago + "  Uso CFDI: " + c.UsoCFDI);
			t.AppendLine("UUID: " + timbre.UUID + "  Fecha de timbrado: " + timbre.Fecha.ToString("yyyy-MM-dd HH:mm:ss", ic));
			return t.ToString();
		}
	}
}
