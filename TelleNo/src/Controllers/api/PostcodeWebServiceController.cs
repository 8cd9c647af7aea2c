/*
 * Exposes two POST actions that each read one property from the JSON body and return the address
 * data PostcodeService finds for it.
 */
using System.Collections.Generic;
using System.Web.Http;
using TelleNo.Models;
using TelleNo.Services.Postcode;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace TelleNo.Controllers.api
{
    public class PostcodeWebServiceController : ApiController
    {
        [HttpPost]
        public IEnumerable<Address> GetAddressListFromPostcode(JObject json)
        {
            dynamic data = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            // A body without a postcode property gives null here, which is passed to the service
            // unchanged.
            string postcode = data.postcode;
            return PostcodeService.GetAddressListFromPostcode(postcode);
        }
        [HttpPost]
        public Address GetAddressById(JObject json)
        {
            dynamic data = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            // The addressId is read by name, as postcode is above.
            string addressId = data.addressId;
            return PostcodeService.GetAddressById(addressId);
        }
    }
}
