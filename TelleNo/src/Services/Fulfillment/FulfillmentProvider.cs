namespace TelleNo.Services.Fulfillment
{
    using System.Collections.Generic;
    using System.Configuration.Provider;

    using TelleNo.Models;

    using belvoVel.Services;

    /// <summary>
    /// ShippingOption provider base class
    /// </summary>
    public abstract class FulfillmentProvider : System.Configuration.Provider.ProviderBase
    {
        /// <summary>
        /// Gets shipping options in a give country by given package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public abstract IEnumerable<FulfillmentOption> GetShippingOptions(PackageInfo package);

        /// <summary>
        /// Gets shipping options in a give country by given package and fulfillment restriction
        /// </summary>
        /// <param name="package"></param>
        /// <param name="restriction"></param>
        /// <returns></returns>
        public abstract IEnumerable<FulfillmentOption> GetShippingOptions(PackageInfo package, FulfillmentRestriction restriction);

        /// <summary>
        /// Adds shipping rule
        /// </summary>
        /// <param name="option"></param>
        /// <param name="providerArgs"></param>
        public abstract void AddShippingOption(FulfillmentOption option, ProviderArguments providerArgs);

        /// <summary>
        /// Updates shipping option
        /// </summary>
        /// <param name="optionId"></param>
        /// <param name="rate"></param>
        /// <param name="postalZoneId"></param>
        /// <param name="providerArgs"></param>
        public abstract void UpdateShippingOption(int optionId, decimal rate, int postalZoneId, ProviderArguments providerArgs);

        /// <summary>
        /// Deletes shipping option
        /// </summary>
        /// <param name="optionId"></param>
        public abstract void DeleteShippingOption(int optionId);

        /// <summary>
        /// Gets or sets IsActive property
        /// </summary>
        public abstract bool IsActive { get; set; }
    }
}
