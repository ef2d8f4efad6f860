using System.Data.Common;
using Evlatia.DataLibrary;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using Telnotra.Data.Wrappers;
using Telnotra.Exceptions;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Clase que contiene los métodos relacionados a las operaciones de la facturacion
    /// </summary>
    public class Facturacion
    {

    }
}
