using System.Configuration.Provider;

using belvoVel.Services;
using TelleNo.Models;
using System.Data.SqlClient;

namespace TelleNo.Services.Tax
{
    /// <summary>
    /// Base for tax providers: the rate lookup is keyed by country and county or state, and
    /// ApplyTax writes its result onto the order.
    /// </summary>
    public abstract class TaxProvider : ProviderBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether the provider
        /// is active - whether it is ready to support tax
        /// service operations.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public abstract bool IsActive { get; set; }

        /// <summary>
        /// Gets the tax rate.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="countyState">The county or state.</param>
        /// <returns></returns>
        public abstract decimal GetTaxRate(string countryCode, string countyState);

        /// <summary>
        /// Gets the tax rate.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="countyState">The county or state.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public abstract decimal GetTaxRate(string countryCode, string countyState, ProviderArguments args);

        /// <summary>
        /// Applies the tax.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public abstract Order ApplyTax(Order order);

        /// <summary>
        /// Applies the tax.
        /// </summary>
        /// <param name="order">Order</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public abstract Order ApplyTax(Order order, ProviderArguments args);


    }
}
