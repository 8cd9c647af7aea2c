/*
 * Declares a services configuration section that names a default provider for many kinds of
 * service and holds a collection of provider entries for each kind. The default-provider
 * attributes are required strings, so loading fails when any one of them is missing. Their getters
 * turn the stored value into a string, and their setters write it back into the section. Each
 * provider collection is a ProviderSettingsCollection checked by ServiceSettingsValidation, which
 * requires every entry to carry a type that can be resolved.
 */
using System;
using System.Configuration;
using belvoVel.Config;

namespace TelleNo.Config
{
    public class ServicesSection : ConfigurationSection
    {
        /// <summary>
        /// Required attribute: the framework refuses to load the section without it. The getter
        /// passes the stored object through Convert.ToString, which gives an empty string rather
        /// than null for a null value.
        /// </summary>
        [ConfigurationProperty("defaultCatalogueProvider", IsRequired = true)]
        public string DefaultCatalogueProvider
        {
            get { return Convert.ToString(this["defaultCatalogueProvider"]); }
            // The setter writes into the element's value table; on a section that was loaded
            // read-only, the configuration framework rejects the write with an error.
            set { this["defaultCatalogueProvider"] = value; }
        }

        /// <summary>
        /// Same pattern as every default in this class: a required string attribute read with
        /// Convert.ToString, so the value is a provider name, not a resolved type.
        /// </summary>
        [ConfigurationProperty("defaultImportProvider", IsRequired = true)]
        public string DefaultImportProvider
        {
            get { return Convert.ToString(this["defaultImportProvider"]); }
            set { this["defaultImportProvider"] = value; }
        }

        [ConfigurationProperty("defaultPostcodeProvider", IsRequired = true)]
        public string DefaultPostcodeProvider
        {
            get { return Convert.ToString(this["defaultPostcodeProvider"]); }
            set { this["defaultPostcodeProvider"] = value; }
        }

        [ConfigurationProperty("defaultFulfillmentProvider", IsRequired = true)]
        public string DefaultFulfillmentProvider
        {
            get { return Convert.ToString(this["defaultFulfillmentProvider"]); }
            set { this["defaultFulfillmentProvider"] = value; }
        }

        [ConfigurationProperty("defaultInventoryProvider", IsRequired = true)]
        public string DefaultInventoryProvider
        {
            get { return Convert.ToString(this["defaultInventoryProvider"]); }
            set { this["defaultInventoryProvider"] = value; }
        }

        [ConfigurationProperty("defaultReviewProvider", IsRequired = true)]
        public string DefaultReviewProvider
        {
            get { return Convert.ToString(this["defaultReviewProvider"]); }
            set { this["defaultReviewProvider"] = value; }
        }

        /// <summary>
        /// Payment has this single default but two collections, paymentProviders and
        /// paymentGatewayProviders; nothing in this class ties the default string to either of
        /// them.
        /// </summary>
        [ConfigurationProperty("defaultPaymentProvider", IsRequired = true)]
        public string DefaultPaymentProvider
        {
            get { return Convert.ToString(this["defaultPaymentProvider"]); }
            set { this["defaultPaymentProvider"] = value; }
        }

        [ConfigurationProperty("defaultTaxProvider", IsRequired = true)]
        public string DefaultTaxProvider
        {
            get { return Convert.ToString(this["defaultTaxProvider"]); }
            set { this["defaultTaxProvider"] = value; }
        }

        [ConfigurationProperty("defaultDropShipmentProvider", IsRequired = true)]
        public string DefaultDropShipmentProvider
        {
            get { return Convert.ToString(this["defaultDropShipmentProvider"]); }
            set { this["defaultDropShipmentProvider"] = value; }
        }

        [ConfigurationProperty("defaultOrderProvider", IsRequired = true)]
        public string DefaultOrderProvider
        {
            get { return Convert.ToString(this["defaultOrderProvider"]); }
            set { this["defaultOrderProvider"] = value; }
        }

        [ConfigurationProperty("defaultCurrencyProvider", IsRequired = true)]
        public string DefaultCurrencyProvider
        {
            get { return Convert.ToString(this["defaultCurrencyProvider"]); }
            set { this["defaultCurrencyProvider"] = value; }
        }

        [ConfigurationProperty("defaultCustomerProvider", IsRequired = true)]
        public string DefaultCustomerProvider
        {
            get { return Convert.ToString(this["defaultCustomerProvider"]); }
            set { this["defaultCustomerProvider"] = value; }
        }

        [ConfigurationProperty("defaultAddressProvider", IsRequired = true)]
        public string DefaultAddressProvider
        {
            get { return Convert.ToString(this["defaultAddressProvider"]); }
            set { this["defaultAddressProvider"] = value; }
        }

        /// <summary>
        /// This is the last default attribute. Each default is held only as text, and no type
        /// lookup happens for it here, unlike the entries in the collections below.
        /// </summary>
        [ConfigurationProperty("defaultTransactionProvider", IsRequired = true)]
        public string DefaultTransactionProvider
        {
            get { return Convert.ToString(this["defaultTransactionProvider"]); }
            set { this["defaultTransactionProvider"] = value; }
        }

        /// <summary>
        /// Each collection getter returns the ProviderSettingsCollection held under its element
        /// name. The ConfigurationValidator attribute makes the framework run
        /// ServiceSettingsValidation on it, so an entry whose type is empty or cannot be resolved
        /// raises an error when the section is validated.
        /// </summary>
        [ConfigurationProperty("catalogueProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection CatalogueProviders
        {
            get
            {
                // The cast holds because the property's type is ProviderSettingsCollection, and
                // when the element is absent from the file the framework supplies an empty
                // collection instead of null.
                return (ProviderSettingsCollection)this["catalogueProviders"];
            }
        }

        [ConfigurationProperty("postcodeProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection PostcodeProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["postcodeProviders"];
            }
        }

        [ConfigurationProperty("fulfillmentProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection FulfillmentProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["fulfillmentProviders"];
            }
        }

        /// <summary>
        /// Business-logic providers have a collection but no matching default attribute in this
        /// section.
        /// </summary>
        [ConfigurationProperty("businessLogicProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection BusinessLogicProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["businessLogicProviders"];
            }
        }

        [ConfigurationProperty("inventoryProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection InventoryProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["inventoryProviders"];
            }
        }

        [ConfigurationProperty("reviewProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection ReviewProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["reviewProviders"];
            }
        }

        [ConfigurationProperty("paymentProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection PaymentProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["paymentProviders"];
            }
        }

        /// <summary>
        /// Payment gateway providers have a collection only; no default attribute names one of
        /// them.
        /// </summary>
        [ConfigurationProperty("paymentGatewayProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection PaymentGatewayProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["paymentGatewayProviders"];
            }
        }

        [ConfigurationProperty("taxProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection TaxProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["taxProviders"];
            }
        }

        [ConfigurationProperty("dropShipmentProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection DropShipmentProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["dropShipmentProviders"];
            }
        }

        [ConfigurationProperty("importProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection ImportProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["importProviders"];
            }
        }

        /// <summary>
        /// Export providers have a collection only, while import has both a collection and the
        /// required defaultImportProvider.
        /// </summary>
        [ConfigurationProperty("exportProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection ExportProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["exportProviders"];
            }
        }

        [ConfigurationProperty("orderProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection OrderProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["orderProviders"];
            }
        }

        [ConfigurationProperty("currencyProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection CurrencyProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["currencyProviders"];
            }
        }

        [ConfigurationProperty("customerProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection CustomerProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["customerProviders"];
            }
        }

        /// <summary>
        /// Promotion providers have a collection but no default attribute in this section.
        /// </summary>
        [ConfigurationProperty("promotionProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection PromotionProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["promotionProviders"];
            }
        }

        [ConfigurationProperty("addressProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection AddressProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["addressProviders"];
            }
        }

        /// <summary>
        /// A new service kind would need a collection here with the same validator attribute and,
        /// where a default is wanted, a required attribute among the defaults above.
        /// </summary>
        [ConfigurationProperty("transactionProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection TransactionProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["transactionProviders"];
            }
        }
    }
}
