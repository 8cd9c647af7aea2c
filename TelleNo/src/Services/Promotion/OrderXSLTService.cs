/*
 * Declares OrderXSLTService, a public class with no members.
 */
using System.Web.Configuration;
using System.Web;
using System.Data.SqlClient;
using System.Xml.XPath;

namespace TelleNo.Services.Promotion
{
	using TelleNo.Models;

	public class OrderXSLTService
	{		

	}
}
