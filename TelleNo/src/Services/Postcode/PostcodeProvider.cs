using System.Collections.Generic;
using System.Configuration.Provider;

namespace TelleNo.Services.Postcode
{
    /// <summary>
    /// Keyed by provider name; PostcodeService fills one from configuration and looks up the
    /// default provider in it by name.
    /// </summary>
    public class PostcodeProviderCollection : ProviderCollection
    {
    }

    /// <summary>
    /// Concrete providers are created from configuration through ProvidersHelper, so each must
    /// derive from this class and have a public parameterless constructor.
    /// </summary>
    public abstract class PostcodeProvider : ProviderBase
    {
        /// <summary>
        /// Returns a collection of addresses
        /// </summary>
        /// <param name="postcode"></param>
        /// <returns></returns>
        public abstract IEnumerable<Models.Address> GetAddressListFromPostcode(string postcode);

        /// <summary>
        /// Gets an address using the Sid
        /// </summary>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public abstract Models.Address GetAddressById(string addressId);

        /// <summary>
        /// Gets whether provider is active
        /// </summary>
        public abstract bool IsActive { get; set; }
    }
}
