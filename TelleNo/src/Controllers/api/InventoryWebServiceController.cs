/*
 * Web API actions that turn JSON input into DataTypeAttributes and forward stock queries to
 * InventoryService. Each action parses its input, imports a dictionary of attributes, calls the
 * service and shapes the reply; the controller keeps no state between calls.
 */
using TelleNo.Services.Inventory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;

namespace TelleNo.Controllers.api
{
    public class InventoryWebServiceController : ApiController
    {
        public bool IsInStock(int productID, string attributes)
        {

            // Any failure, whether bad JSON or a service error, is swallowed, so the caller gets
            // false exactly as for an out-of-stock product.
            try
            {
                var attributesObj = new belvoVel.Models.DataTypeAttributes();
                attributesObj.Import(JsonConvert.DeserializeObject<Dictionary<string, object>>(attributes));


                // The result is serialized and parsed back with bool.Parse; if it is not a
                // boolean, Parse throws and the catch returns false.
                return bool.Parse(JsonConvert.SerializeObject(TelleNo.Services.Inventory.InventoryService.IsInStock(productID, attributesObj)));
            }
            catch (Exception)
            { }

            return false;
        }
        [HttpPost]
        public string GetInventoryStatusBySku(JObject data)
        {
            try
            {
                // Reading the JSON as dynamic gives sku and attributes by name; if either is
                // missing, calling ToString on the null throws and becomes the error status below.
                dynamic dataClone = JsonConvert.DeserializeObject<object>(data.ToString());
                dynamic sku = dataClone.sku;
                dynamic attributes = dataClone.attributes;
                var attributesDic = new belvoVel.Models.DataTypeAttributes();
                attributesDic.Import((Dictionary<string, object>)JsonConvert.DeserializeObject(attributes.ToString(), typeof(Dictionary<string, object>)));
                return JsonConvert.SerializeObject(TelleNo.Services.Inventory.InventoryService.GetInventoryStatusBySku(sku.ToString(), attributesDic));
            }
            catch (Exception)
            {
                // Failures answer an error status, without the exception's message or stack trace.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// There is no exception handling here, and parentSku is passed on unchecked.
        /// </summary>
        [HttpGet]
        public System.Collections.Generic.List<TelleNo.Models.Inventory> GetInventoryDataByParentSku(string parentSku) {
            return TelleNo.Services.Inventory.InventoryService.GetInventoryDataByParentSku(parentSku);
        }
    }
}
