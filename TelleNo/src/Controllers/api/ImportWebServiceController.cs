/*
 * Two POST endpoints start a named import provider's import from a JSON body that names the
 * provider, an optional overwrite flag and, for the second endpoint, a destination. Any exception
 * thrown while reading the body or importing is answered as a 500 status.
 */
using TelleNo.Services.Import;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Configuration;
using System.Web.Http;

namespace TelleNo.Controllers.api {
    public class ImportWebServiceController : ApiController {

        [HttpPost]
        public void Import(JObject json) {
            try {
                // The JObject is turned back into text and parsed as dynamic so its fields can be
                // read by name; a missing field reads as null.
                dynamic config = Newtonsoft.Json.JsonConvert.DeserializeObject(json.ToString());
                string importProvider = config.ProviderName;
                bool overwrite = false;
                if (config.Overwrite != null) {
                    // Overwrite stays false unless the text parses as a boolean, so "yes" or "1"
                    // gives false.
                    Boolean.TryParse(config.Overwrite.ToString(), out overwrite);
                }

                ImportService.Provider(importProvider).Import(overwrite);
            } catch (Exception) {
                // A failed import answers an error status, without the exception's text.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }

        [HttpPost]
        public void ImportToDestination(JObject json) {
            try {
                dynamic config = Newtonsoft.Json.JsonConvert.DeserializeObject(json.ToString());
                string importProvider = config.ProviderName;
                // A missing Destination cannot convert to int and throws, which the catch turns
                // into a 500.
                int destination = config.Destination;
                bool overwrite = false;
                if (config.Overwrite != null) {
                    Boolean.TryParse(config.Overwrite.ToString(), out overwrite);
                }

                ImportService.Provider(importProvider).Import(destination, overwrite);
            } catch (Exception) {
                // A failed import answers an error status, without the exception's text.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }
    }
}
