/*
 * Holds the shared error texts for configuration and licensing failures. Most come in threes per
 * provider area (Fulfillment, Postcode, Address, Order, Catalogue, DropShipment, Inventory,
 * Currency, Customer, Promotion, Tax, Transaction). The three cases are a missing configuration
 * section, a default provider that could not be instantiated, and required provider attributes
 * that are null.
 */
namespace TelleNo
{
    /// <summary>
    /// Every member is static, so callers read the texts as Messages.Name without creating an
    /// instance.
    /// </summary>
    public class Messages
    {
        public Messages()
        { }

        /// <summary>
        /// These are static fields rather than constants, so their values are read at run time and
        /// any code can reassign them. A message for a new area should follow the same three-part
        /// naming so the set stays uniform.
        /// </summary>
        public static string FulfillmentConfigSectionNotFound = "Fulfillment configuration section could not be found";
        /// <summary>
        /// This text describes failure to create the configured default provider, which is a
        /// separate case from the missing-section text above it.
        /// </summary>
        public static string FulfillmentProviderInstantiationError = "Fulfillment default provider could not be instantiated";
        /// <summary>
        /// This text reports null required attributes on the provider entry, the third case in each
        /// area's set.
        /// </summary>
        public static string FulfillmentRequiredAttributesMissing = "Some of the required attributes of FulfillmentProvider are NULL";
        public static string PostcodeConfigSectionNotFound = "Postcode configuration section could not be found";
        public static string PostcodeProviderInstantiationError = "Postcode default provider could not be instantiated";
        public static string PostcodeRequiredAttributesMissing = "Some of the required attributes of PostcodeProvider are NULL";
        public static string AddressConfigSectionNotFound = "Address configuration section could not be found";
        public static string AddressProviderInstantiationError = "Address default provider could not be instantiated";
        public static string AddressRequiredAttributesMissing = "Some of the required attributes of AddressProvider are NULL";
        public static string OrderConfigSectionNotFound = "Order configuration section could not be found";
        public static string OrderProviderInstantiationError = "Order default provider could not be instantiated";
        public static string OrderRequiredAttributesMissing = "Some of the required attributes of OrderProvider are NULL";
        public static string CatalogueConfigSectionNotFound = "Catalogue configuration section could not be found";
        public static string CatalogueProviderInstantiationError = "Catalogue default provider could not be instantiated";
        public static string CatalogueRequiredAttributesMissing = "Some of the required attributes of CatalogueProvider are NULL";
        /// <summary>
        /// DropShipment and Inventory follow the same three-message pattern as the areas above.
        /// </summary>
        public static string DropShipmentConfigSectionNotFound = "DropShipment configuration section could not be found";
        public static string DropShipmentProviderInstantiationError = "DropShipment default provider could not be instantiated";
        public static string DropShipmentRequiredAttributesMissing = "Some of the required attributes of DropShipmentProvider are NULL";
        public static string InventoryConfigSectionNotFound = "Inventory configuration section could not be found";
        public static string InventoryProviderInstantiationError = "Inventory default provider could not be instantiated";
        public static string InventoryRequiredAttributesMissing = "Some of the required attributes of InventoryProvider are NULL";
        public static string CurrencyConfigSectionNotFound = "Currency configuration section could not be found";
        public static string CurrencyProviderInstantiationError = "Currency default provider could not be instantiated";
        public static string CurrencyRequiredAttributesMissing = "Some of the required attributes of CurrencyProvider are NULL";
        /// <summary>
        /// The Customer, Promotion, Tax and Transaction areas repeat the pattern, each trio kept in
        /// config-section, instantiation, attributes order.
        /// </summary>
        public static string CustomerConfigSectionNotFound = "Customer configuration section could not be found";
        public static string CustomerProviderInstantiationError = "Customer default provider could not be instantiated";
        public static string CustomerRequiredAttributesMissing = "Some of the required attributes of CustomerProvider are NULL";
        public static string PromotionConfigSectionNotFound = "Promotion configuration section could not be found";
        public static string PromotionProviderInstantiationError = "Promotion default provider could not be instantiated";
        public static string PromotionRequiredAttributesMissing = "Some of the required attributes of PromotionProvider are NULL";
        public static string TaxConfigSectionNotFound = "Tax configuration section could not be found";
        public static string TaxProviderInstantiationError = "Tax default provider could not be instantiated";
        public static string TaxRequiredAttributesMissing = "Some of the required attributes of TaxProvider are NULL";
        public static string TransactionConfigSectionNotFound = "Transaction configuration section could not be found";
        public static string TransactionProviderInstantiationError = "Transaction default provider could not be instantiated";
        public static string TransactionRequiredAttributesMissing = "Some of the required attributes of TransactionProvider are NULL";
        /// <summary>
        /// Discount has only a required-attributes message, with no config-section or instantiation
        /// counterpart.
        /// </summary>
        public static string DiscountRequiredAttributesMissing = "Some of the required attributes of Tax are NULL";
        /// <summary>
        /// This is the one licensing message. It points the reader to domain, IP or software
        /// version, and the host and version are parts of the activation string that Licensing
        /// builds.
        /// </summary>
        public static string LicenseActivationError = "Your License has not been verified, Services have been disabled. Please verify your domain, ip, or software version.";
    }
}
