// Stand-in for the LabsMobile SMS gateway SOAP client of ApalachesFacturas (the gateway cannot be reached here):
// SendSMS writes the message XML into the output folder (Stubs.Salida) and answers a receipt.
//
// Output layout (in the output folder):
//   sms_<yyyyMMddHHmmssfff>_<subid>.xml   the message XML as received
// Receipt codes of this stand-in: 0 = message accepted (written); 11 = the text is not well-formed XML (nothing written).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Stubs;

namespace ApalachesFacturas.ServiceReference2
{
	/// <summary>
	/// Cliente del servicio de envío de SMS.
	/// </summary>
	public class LabsMobileWsdlPortTypeClient
	{
		/// <summary>
		/// Envía el mensaje descrito por <paramref name="xml"/> (&lt;sms&gt; con destinatarios y texto):
		/// lo guarda en la carpeta de salida y responde el acuse con código, mensaje y subid.
		/// </summary>
		/// <param name="userAgent">Agente del cliente; no se usa.</param>
		/// <param name="usuario">Usuario de la cuenta; no se usa.</param>
		/// <param name="clave">Clave de la cuenta; no se usa ni se guarda.</param>
		/// <param name="xml">Mensaje en XML.</param>
		/// <returns>Acuse en XML: &lt;response&gt;&lt;code&gt;…&lt;/code&gt;&lt;message&gt;…&lt;/message&gt;[&lt;subid&gt;…&lt;/subid&gt;]&lt;/response&gt;.</returns>
		public string SendSMS(string userAgent, string usuario, string clave, string xml)
		{
			try
			{
				XDocument.Parse(xml ?? string.Empty);
			}
			catch (XmlException)
			{
				return new XElement("response", new XElement("code", 11), new XElement("message", "Badly formed XML in request.")).ToString(SaveOptions.DisableFormatting);
			}
			string subid = Guid.NewGuid().ToString("N");
			string archivo = Salida.Archivo("sms_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_" + subid + ".xml");
			File.WriteAllText(archivo, xml, new UTF8Encoding(false));
			return new XElement("response", new XElement("code", 0), new XElement("message", "Message has been successfully sent."),
				new XElement("subid", subid)).ToString(SaveOptions.DisableFormatting);
		}
	}
}
