using System.Collections.Generic;
using System.Configuration.Provider;

namespace TelleNo.Services.Currency
{
    public class CurrencyProviderCollection : ProviderCollection
    {
    }

    /// <summary>
    /// Provides an abstract base class for all Currency providers.
    /// </summary>
    public abstract class CurrencyProvider : ProviderBase
    {
        /// <summary>
        /// Gets all currencies
        /// </summary>
        public abstract IEnumerable<Models.Currency> GetCurrencies();

        /// <summary>
        /// Gets a currency by its id
        /// </summary>
        public abstract Models.Currency GetCurrency(int currencyID);

        /// <summary>
        /// Gets a currency by its ISO code
        /// </summary>
        public abstract Models.Currency GetCurrencyByIso(string isoCode);

        /// <summary>
        /// Gets the shop's default currency
        /// </summary>
        public abstract Models.Currency GetDefaultCurrency();

        public abstract void UpdateCurrency(int currencyID, string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate);

        public abstract int AddCurrency(string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate);

        public abstract void DeleteCurrency(int currencyID);

        /// <summary>
        /// Gets whether provider is active
        /// </summary>
        public abstract bool IsActive { get; set; }
    }
}
