using System.Data.Common;
using Evlatia.DataLibrary;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Properties;
using Evlatia.Entities;
using Zeion.Data.Wrappers;
using Zeion.Exceptions;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Clase que contiene los métodos relacionados a las operaciones de la facturacion
    /// </summary>
    public class Facturacion
    {

    }
}
