using System.Web;
using System.Configuration.Provider;

namespace TelleNo.Services.Import
{
    /// <summary>
    /// Summary description for ImportProviderCollection
    /// </summary>
    public class ImportProviderCollection : ProviderCollection
    {
        /// <summary>
        /// Typed collection that ProvidersHelper fills from configuration.
        /// </summary>
        public ImportProviderCollection()
        {
        }
    }
}
