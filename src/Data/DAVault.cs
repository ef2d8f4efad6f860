/*
 * Declares a data-access class that holds no members.
 */
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Wrappers;
using Zeion.Data.Commands;
using Evlatia.Entities;
using Evlatia.DataLibrary.Configuration;

namespace Evlatia.DataLibrary.Data
{
	public class DAVault
	{
		
	}
}
