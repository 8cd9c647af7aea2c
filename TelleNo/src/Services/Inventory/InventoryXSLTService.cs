using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using TelleNo.Models;
using Currency = TelleNo.Models.Currency;

namespace TelleNo.Services.Inventory
{
    /// <summary>
    /// Summary description for InventoryXSLTService
    /// </summary>
    public class InventoryXSLTService
    {
        // Made once: each serializer made with a root attribute builds its own assembly, never unloaded.
        private static readonly XmlSerializer _inventorySerializer = new XmlSerializer(typeof(Models.Inventory), new XmlRootAttribute("InventoryData"));
        private static readonly XmlSerializer _inventoryListSerializer = new XmlSerializer(typeof(List<Models.Inventory>), new XmlRootAttribute("InventoryData"));

        /// <summary>
        /// A method for Umbraco XSLT to invoke.
        /// </summary>
        /// <param name="productID">The unique key of the product to retrieve</param>
        /// <returns>An XML representation of the inventory information</returns>
        public static XPathNavigator GetInventoryData(int productID)
        {
            // The document is built in memory so XSLT extension calls get a navigator rather than
            // a string.
            XmlDocument doc = new XmlDocument();
            XPathNavigator nav = doc.CreateNavigator();
            using (XmlWriter wr = nav.AppendChild())
            {
                // The root is renamed to InventoryData so templates have a fixed element name to
                // match on.
                _inventorySerializer.Serialize(wr, TelleNo.Services.Inventory.InventoryService.GetInventoryData(productID));
            }
            return nav;
        }

        public static XPathNavigator GetInventoryDataBySku(string sku)
        {
            XmlDocument doc = new XmlDocument();
            XPathNavigator nav = doc.CreateNavigator();
            using (XmlWriter wr = nav.AppendChild())
            {
                // The list is serialised under the same InventoryData root as the single-item
                // version, so one template can match both.
                _inventoryListSerializer.Serialize(wr, TelleNo.Services.Inventory.InventoryService.GetInventoryDataBySku(sku));
            }
            return nav;
        }

        public static void DeleteInventoryItem(int InventoryID)
        {
            InventoryService.DeleteInventoryItem(InventoryID);
        }
    }
}
