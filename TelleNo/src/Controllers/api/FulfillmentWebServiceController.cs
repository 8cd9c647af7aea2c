/*
 * Given a posted country code, this builds a package description from the current customer's order
 * and asks the fulfillment service for shipping options. The country code is first turned into a
 * numeric zone by GetShippingZone, and that zone becomes the package's destination. Package size
 * comes from the order lines: the widest line sets the width, and heights and weights are summed
 * as if the items were stacked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using TelleNo.Services.Fulfillment;
using TelleNo.Services.Orders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelleNo.Models;
namespace TelleNo.Controllers.api
{
    public class FulfillmentWebServiceController : ApiController
    {

        [HttpPost]
        public IEnumerable<FulfillmentOption> GetShippingOptions(JObject json)
        {
            // The request body is serialized again and read back as a dynamic object; if
            // "countryCode" is absent, countryCode is null and falls to the default zone 3.
            dynamic d = JsonConvert.DeserializeObject(json.ToString());
            string countryCode = d.countryCode;


            TelleNo.Models.Order order = OrderService.GetCurrentCustomerOrder();
            if (order == null)
                throw new Exception("No order was found for the current customer.");

            PackageInfo pInfo = new PackageInfo
            {
                CreatedBy = order.CreatedBy,
                CreatedOn = order.CreatedOn,
                ModifiedBy = order.CreatedBy,
                ModifiedOn = order.CreatedOn,
                PackageInfoID = 1,
                Weight = order.ItemsWeight,
                Value = order.OrderTotal - order.ShippingAmount,
                ToCountryCode = GetShippingZone(countryCode).ToString()
            };

            // First throws if the order has no lines; for widths 10 and 20 the width is 20, and
            // for heights 5 and 3 the height is 8.
            decimal width = order.OrderLines.OrderByDescending(line => line.Width).First().Width;
            decimal height = order.OrderLines.Sum(line => line.Height);
            decimal weight = order.OrderLines.Sum(line => line.LineWeight);

            pInfo.Width = width;
            pInfo.Height = height;
            // This replaces the ItemsWeight set in the initializer with the sum of the line
            // weights.
            pInfo.Weight = weight;

            return FulfillmentService.GetOptions(pInfo);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "gb" or null returns 3; GB is zone 0, the first
        /// list is zone 1, the second list is zone 2, and any other code is zone 3.
        /// </summary>
        private static int GetShippingZone(string country)
        {
            switch (country)
            {
                case "GB":
                    return 0;
                case "AL":
                case "AN":
                case "AT":
                case "BE":
                case "BG":
                case "CY":
                case "CZ":
                case "DE":
                case "DK":
                case "EE":
                case "ES":
                case "FI":
                case "FR":
                case "GR":
                case "HU":
                case "IE":
                case "IT":
                case "LT":
                case "LU":
                case "LV":
                case "MT":
                case "NL":
                case "PL":
                case "PT":
                case "RO":
                case "SE":
                case "SI":
                case "SK":
                case "YU":
                    return 1;
                case "CC":
                case "CX":
                case "EH":
                case "FM":
                case "GS":
                case "HM":
                case "IO":
                case "MC":
                case "MP":
                case "NF":
                case "PF":
                case "PM":
                case "PN":
                case "PW":
                case "SH":
                case "SJ":
                case "SM":
                case "SU":
                case "TF":
                case "TK":
                case "UM":
                case "VG":
                case "WF":
                case "YT":
                case "ZR":
                    return 2;
                default:
                    return 3;
            }
        }
    }
}
