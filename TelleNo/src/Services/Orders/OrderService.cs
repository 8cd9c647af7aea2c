/*
 * Exposes order operations as static methods that each forward their arguments to an OrderProvider
 * chosen by configuration. The first call that needs a provider checks licensing, reads a mapped
 * configuration file under the web application's root, creates every configured order provider
 * into a shared collection and keeps the one named as default. Later calls reuse those static
 * instances, so every caller in the application domain shares one default provider. No public
 * method here validates or transforms its arguments; each returns what the default provider
 * returns and lets its exceptions propagate.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using TelleNo.Config;
using TelleNo.Models;
using belvoVel.Models;

#endregion

namespace TelleNo.Services.Orders
{
    using Address = TelleNo.Models.Address;
    using Transaction = TelleNo.Models.Transaction;
    
    /// <summary>
    /// Provides management functionalities to handle Orders.
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// Default provider used by every public method below. It stays null until a load
        /// completes, and LoadProviders treats null as meaning nothing has been loaded yet.
        /// </summary>
        private static OrderProvider _provider = null;
        /// <summary>
        /// Every provider created from the configuration, looked up by name in Provider(String). It
        /// is assigned before the default is picked, so it can already hold a collection while
        /// _provider is still null after a failed load.
        /// </summary>
        private static OrderProviderCollection _providers = null;
        private static OrdersServiceSection sec;
        /// <summary>
        /// Guards the loading block so that only one thread at a time reads the configuration and
        /// creates providers.
        /// </summary>
        private static Object _lock = new Object();

        /// <summary>
        /// Returns the default provider, loading it first if needed. Every public method goes
        /// through here, so any of them can throw the license and loading exceptions raised in
        /// LoadProviders.
        /// </summary>
        internal static OrderProvider Provider()
        {
            LoadProviders();
            
            return _provider;
        }

        /// <summary>
        /// Looks up a provider by its configured name after loading. It does not fall back to the
        /// default, so the result for a name absent from the collection is whatever the
        /// collection's indexer yields for it.
        /// </summary>
        internal static OrderProvider Provider(String providerName)
        {
            LoadProviders();
            
            return (OrderProvider)_providers[providerName];
        }

        /// <summary>
        /// Returns the whole collection after ensuring it is loaded, for callers that need to
        /// enumerate providers or choose one themselves.
        /// </summary>
        internal static OrderProviderCollection Providers()
        {
            LoadProviders();
            
            return _providers;
        }

        /// <summary>
        /// Loads the providers lazily, once per application domain, with a check before and after
        /// taking the lock.
        /// </summary>
        private static void LoadProviders()
        {
            // Fast path: once a default provider is set, nothing below runs again, including the
            // license check and the lock.
            if (_provider == null)
            {
                
                // The license is checked before locking and on every call while no provider is
                // loaded, so a failed check is not remembered; the next call checks again.
                if (Licensing.Validate())
                {
                    //Lock the provider loading process
                    lock (_lock)
                    {

                        // Do this again to make sure _provider is still null
                        if (_provider == null)
                        {
                            //Read the configuration specific information for the current Provider
                            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                            // This needs a live HttpContext, so the first load must happen during
                            // a web request. The "~" makes the path relative to the application
                            // root rather than to the current request's folder.
                            fileMap.ExeConfigFilename = System.Web.HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
                            // Opens the mapped file as a standalone configuration;
                            // ConfigurationUserLevel.None means no per-user configuration is
                            // merged in.
                            var configFile = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, System.Configuration.ConfigurationUserLevel.None);
                            // GetSectionGroup returns null when the file has no group with this
                            // name, and the next line then throws a NullReferenceException.
                            var sectionGroup = configFile.GetSectionGroup("elvavelCommerce");
                            // The cast requires the "services" entry to be a ServicesSection; any
                            // other section type makes it throw an InvalidCastException.
                            ServicesSection servicesSection = (ServicesSection)sectionGroup.Sections["services"];

                            // A fresh collection is built on each attempt, so a load that fails
                            // after this line is redone from scratch on the next call rather than
                            // reusing its partial results.
                            _providers = new OrderProviderCollection();
                            
                            //Instantiate the providers.
                            System.Web.Configuration.ProvidersHelper.InstantiateProviders(servicesSection.OrderProviders, _providers, typeof(OrderProvider));
                            // Picks the default by the name held in DefaultOrderProvider. A name
                            // that matches no created entry leaves _provider null.
                            _provider = (OrderProvider)_providers[servicesSection.DefaultOrderProvider];

                            // Null here means the configured default name was not among the
                            // providers just created.
                            if (_provider == null)
                            {
                                // Throwing leaves _provider null, so the next call repeats the
                                // whole load; until then _providers keeps the collection built in
                                // this attempt.
                                throw new InvalidOperationException(Messages.OrderProviderInstantiationError);
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when license validation fails. In that case no configuration is
                    // read and no provider is created.
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
                    
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static Order GetOrder(Int32 orderId)
        {
            // Fetches an order by integer id through the default provider. What an unknown id
            // produces is up to the provider.
            return Provider().GetOrder(orderId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static Order AddShippingAddress(Address address)
        {
            // No order is passed in, so the provider decides which order receives the address and
            // returns it.
            return Provider().AddShippingAddress(address);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static Order AddBillingAddress(Address address)
        {
            // Same pattern as AddShippingAddress, for the billing address; the returned Order
            // comes from the provider.
            return Provider().AddBillingAddress(address);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        /// <returns></returns>
        public static Order GetOrder(Guid orderGuid)
        {
            // Guid overload of GetOrder; both overloads reach the same default provider instance.
            return Provider().GetOrder(orderGuid);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Order> GetAllOrders()
        {
            // The provider's sequence is returned as is, without being copied or enumerated here.
            return Provider().GetAllOrders();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public static IEnumerable<Order> GetAllOrders(String orderStatus)
        {
            // The status string is forwarded unchanged, so matching rules such as case sensitivity
            // belong to the provider.
            return Provider().GetAllOrders(orderStatus);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Order> GetCustomerOrders()
        {
            // The parameterless overload maps to the provider's GetCurrentCustomerOrders rather
            // than to a GetCustomerOrders overload, so the provider decides who the current
            // customer is.
            return Provider().GetCurrentCustomerOrders();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IEnumerable<Order> GetCustomerOrders(Guid userId)
        {
            // Selects orders by user id; the overloads that take a status narrow this further.
            return Provider().GetCustomerOrders(userId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static IEnumerable<Order> GetCustomerOrders(String userName)
        {
            // Selects orders by user name; a null or empty name is forwarded as is.
            return Provider().GetCustomerOrders(userName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public static IEnumerable<Order> GetCustomerOrders(Guid userId, String orderStatus)
        {
            // Combines the user id with a status filter in a single provider call.
            return Provider().GetCustomerOrders(userId, orderStatus);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public static IEnumerable<Order> GetCustomerOrders(String userName, String orderStatus)
        {
            // Combines the user name with a status filter in a single provider call.
            return Provider().GetCustomerOrders(userName, orderStatus);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static Order GetCurrentCustomerOrder()
        {
            // Returns one order for the customer the provider considers current; the Guid and
            // String overloads below name the customer explicitly.
            return Provider().GetCurrentCustomerOrder();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static Order GetCurrentCustomerOrder(Guid userId)
        {
            // Names the customer by user id.
            return Provider().GetCurrentCustomerOrder(userId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static Order GetCurrentCustomerOrder(String userName)
        {
            // Names the customer by user name.
            return Provider().GetCurrentCustomerOrder(userName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="oldUserName"></param>
        /// <param name="newUserName"></param>
        /// <returns></returns>
        public static Order MergeOrders(String oldUserName, String newUserName)
        {
            // Argument order matters: oldUserName goes first and newUserName second, exactly as
            // the provider's signature expects, and the merged Order comes back.
            return Provider().MergeOrders(oldUserName, newUserName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <param name="orderDate"></param>
        /// <param name="orderStatusId"></param>
        /// <param name="orderStatus"></param>
        /// <param name="userName"></param>
        /// <param name="email"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="fulfillmentOptionId"></param>
        /// <param name="shippingAmount"></param>
        /// <param name="handlingAmount"></param>
        /// <param name="taxAmount"></param>
        /// <param name="taxRate"></param>
        /// <param name="couponCodes"></param>
        /// <param name="discountAmount"></param>
        /// <param name="specialInstructions"></param>
        /// <param name="shippingAddressID"></param>
        /// <param name="billingAddressID"></param>
        /// <returns></returns>
        public static Order CreateOrder(String orderNumber, 
                                        DateTime orderDate, 
                                        Int32 orderStatusId, 
                                        String orderStatus, 
                                        String userName, 
                                        String email, 
                                        String firstName, 
                                        String lastName,
                                        String shippingPhone,
                                        Int32 fulfillmentOptionId, 
                                        Decimal shippingAmount, 
                                        Decimal handlingAmount, 
                                        Decimal taxAmount, 
                                        Decimal taxRate, 
                                        String couponCodes, 
                                        Decimal discountAmount, 
                                        String specialInstructions, 
                                        Int32 shippingAddressID, 
                                        Int32 billingAddressID, 
                                        String userIP, 
                                        String shippingTrackingNumber, 
                                        Int32 numberOfPackages, 
                                        String packagingNotes, 
                                        String shipmentID, 
                                        DateTime createdOn, 
                                        String createdBy, 
                                        DateTime modifiedOn, 
                                        String modifiedBy)
        {
            // fulfillmentOptionId is a plain Int32 here and converts implicitly to the provider's
            // Nullable<Int32>, so this path always passes a value and never null. Of the 27
            // arguments forwarded by position, many share the types String and Decimal, so
            // reordering either parameter list alone would swap values without a compile error.
            return Provider().CreateOrder(
                                            orderNumber, 
                                            orderDate, 
                                            orderStatus,
                                            userName, 
                                            email, 
                                            firstName, 
                                            lastName, 
                                            shippingPhone, 
                                            fulfillmentOptionId, 
                                            shippingAmount,
                                            handlingAmount, 
                                            taxAmount,
                                            taxRate, 
                                            couponCodes, 
                                            discountAmount, 
                                            specialInstructions,
                                            shippingAddressID, 
                                            billingAddressID, 
                                            userIP,
                                            shippingTrackingNumber, 
                                            numberOfPackages,
                                            packagingNotes, 
                                            shipmentID, 
                                            createdOn,
                                            createdBy, 
                                            modifiedOn, 
                                            modifiedBy
                                            ); 
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static Order CreateOrder(Order order)
        {
            // Object overload: returns the Order the provider gives back.
            return Provider().CreateOrder(order);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public static void CancelOrder(Order order)
        {
            // Cancels through the provider using the order object.
            Provider().CancelOrder(order);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        public static void CancelOrder(Int32 orderId)
        {
            // Cancels by integer id.
            Provider().CancelOrder(orderId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        public static void CancelOrder(Guid orderGuid)
        {
            // Cancels by Guid; all three overloads reach the same provider.
            Provider().CancelOrder(orderGuid);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public static void DeleteOrder(Order order)
        {
            // Deletes through the provider using the order object; how this differs from
            // cancelling is up to the provider.
            Provider().DeleteOrder(order);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        public static void DeleteOrder(Int32 orderId)
        {
            // Deletes by integer id.
            Provider().DeleteOrder(orderId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        public static void DeleteOrder(Guid orderGuid)
        {
            // Deletes by Guid.
            Provider().DeleteOrder(orderGuid);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public static void UpdateOrder(Order order)
        {
            // Saves changes made to the passed Order; nothing is returned, so a failure shows only
            // as an exception from the provider.
            Provider().UpdateOrder(order);
        }

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public static Transaction CommitOrder(Order order, 
                                            String transactionID, 
                                            Decimal transactionAmount,
                                            String transactionType)
        {
            // Returns the Transaction the provider records for this order. The transaction type is
            // a free string here, and the amount is passed through as a Decimal without rounding.
            return Provider().CommitOrder(order, transactionID, transactionAmount, transactionType);
        }

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public static Transaction CommitOrder(String orderId, 
                                            String transactionID, 
                                            Decimal transactionAmount,
                                            String transactionType)
        {
            // In this overload orderId is a String, unlike the Int32 taken by GetOrder,
            // CancelOrder and DeleteOrder; it is passed on without conversion.
            return Provider().CommitOrder(orderId, transactionID, transactionAmount, transactionType);
        }

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="orderGuid"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public static Transaction CommitOrder(Guid orderGuid, 
                                            String transactionID, 
                                            Decimal transactionAmount,
                                            String transactionType)
        {
            // Guid overload of CommitOrder, with the same transaction arguments.
            return Provider().CommitOrder(orderGuid, transactionID, transactionAmount, transactionType);
        }

        /// <summary>
        /// Order.TransactOrder Overload. Processes a transaction from an 
        /// order object.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="transType"></param>
        public static Transaction TransactOrder(Order order, TransactionType transType)
        {
            // Takes the TransactionType enum rather than the transaction type string that
            // CommitOrder takes, and returns the provider's Transaction.
            return Provider().TransactOrder(order, transType);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public static void RefundOrder(Order order)
        {
            // Refunds through the provider; no amount is passed, so the provider works it out from
            // the order.
            Provider().RefundOrder(order);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLine"></param>
        /// <returns></returns>
        public static Int32 AddOrderLine(OrderLine orderLine)
        {
            // Returns the Int32 that the provider gives for a prepared OrderLine.
            return Provider().AddOrderLine(orderLine);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="sku"></param>
        /// <param name="productId"></param>
        /// <param name="productName"></param>
        /// <param name="productDescription"></param>
        /// <param name="productImage"></param>
        /// <param name="productUrl"></param>
        /// <param name="weight"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="length"></param>
        /// <param name="downloadUrl"></param>
        /// <param name="quantity"></param>
        /// <param name="pricePaid"></param>
        /// <param name="discount"></param>
        /// <param name="taxAmount"></param>
        /// <param name="taxRate"></param>
        /// <param name="total"></param>
        /// <param name="currency"></param>
        /// <param name="shipmentID"></param>
        /// <param name="attributes"></param>
        /// <param name="createdOn"></param>
        /// <param name="createdBy"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        /// <returns></returns>
        public static Int32 AddOrderLine(Int32 orderId, 
                                        String sku, 
                                        Int32 productId, 
                                        String productName,
                                        String productDescription, 
                                        String productImage, 
                                        String productUrl, 
                                        Decimal weight, 
                                        Decimal width, 
                                        Decimal height, 
                                        Decimal length,
                                        String downloadUrl, 
                                        Int32 quantity, 
                                        Decimal pricePaid,
                                        Decimal discount, 
                                        Decimal taxAmount,
                                        Decimal taxRate, 
                                        Decimal total, 
                                        String currency,
                                        Int32 shipmentID, 
                                        DataTypeAttributes attributes, 
                                        DateTime createdOn,
                                        String createdBy, 
                                        DateTime modifiedOn, 
                                        String modifiedBy)
        {
            // Forwards 25 arguments by position in the same order as the provider's signature;
            // weight, width, height and length are all Decimal, so swapping any of them in either
            // list still compiles.
            return Provider().AddOrderLine(orderId, sku, productId, productName,
                                           productDescription, productImage, productUrl,
                                           weight, width, height, length, downloadUrl,
                                           quantity, pricePaid, discount, taxAmount, 
                                           taxRate, total, currency, 
                                           shipmentID, attributes, createdOn, createdBy,
                                           modifiedOn, modifiedBy
                                           ); 
        }
        
        /// <summary>
        /// OrderLine.AddOrderLine Overload.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="quantity"></param>
        /// <param name="order"></param>
        /// <param name="taxAmount"></param>
        /// <param name="taxRate"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public static Order AddOrderLine(Order order, 
                                        Product product,
                                        Int32 quantity, 
                                        Decimal taxAmount, 
                                        Decimal taxRate, 
                                        Decimal total)
        {
            // Unlike the other two AddOrderLine overloads, this one returns an Order rather than
            // an Int32, so callers receive the provider's order after the line is added.
            return Provider().AddOrderLine(order, product, quantity, taxAmount, taxRate,
                                            total);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLine"></param>
        public static void DeleteOrderLine(OrderLine orderLine)
        {
            // Removes a line using the OrderLine object.
            Provider().DeleteOrderLine(orderLine);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLineId"></param>
        public static void DeleteOrderLine(Int32 orderLineId)
        {
            // Removes a line by its id.
            Provider().DeleteOrderLine(orderLineId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLineId"></param>
        /// <param name="quantity"></param>
        public static void UpdateOrderLineQuantity(Int32 orderLineId, Int32 quantity)
        {
            // The quantity is forwarded without a range check here, so zero or negative values
            // reach the provider unchanged.
            Provider().UpdateOrderLineQuantity(orderLineId, quantity);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusID"></param>
        /// <returns></returns>
        public static OrderStatus GetOrderStatus(Int32 orderStatusID)
        {
            // Looks up a status by its numeric id.
            return Provider().GetOrderStatus(orderStatusID);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<OrderStatus> GetAllOrderStatus()
        {
            // Returns every status the provider knows, as an IEnumerable.
            return Provider().GetAllOrderStatus();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sortOrder"></param>
        /// <param name="name"></param>
        /// <param name="createdOn"></param>
        /// <param name="createdBy"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        /// <returns></returns>
        public static OrderStatus AddOrderStatus(Int32 sortOrder,
                                                String name,
                                                DateTime createdOn,
                                                String createdBy,
                                                DateTime modifiedOn,
                                                String modifiedBy)
        {
            // Returns the OrderStatus the provider creates. The audit dates and names come from
            // the caller and are not filled in here.
            return Provider().AddOrderStatus(sortOrder, name, createdOn, createdBy, 
                                              modifiedOn, modifiedBy); 
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusID"></param>
        public static void DeleteOrderStatus(Int32 orderStatusID)
        {
            // Deletes a status by id; any effect on orders that still use the status is the
            // provider's concern.
            Provider().DeleteOrderStatus(orderStatusID);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusID"></param>
        /// <param name="sortOrder"></param>
        /// <param name="name"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        public static void UpdateOrderStatus(Int32 orderStatusID, 
                                            Int32 sortOrder,
                                            String name,
                                            DateTime modifiedOn,
                                            String modifiedBy)
        {
            // Unlike AddOrderStatus, this takes only the modifiedOn and modifiedBy audit values.
            Provider().UpdateOrderStatus(orderStatusID, sortOrder, name, modifiedOn, 
                                          modifiedBy); 
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static IEnumerable<OrderNote> GetAllOrderNotes(Int32 orderId)
        {
            // Returns the notes for one order by its integer id.
            return Provider().GetAllOrderNotes(orderId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="couponCode"></param>
        public static void AssignCouponCode(String couponCode)
        {
            // No order is passed in, so the provider decides which order receives the coupon code.
            Provider().AssignCouponCode(couponCode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="option"></param>
        public static void AddShippingAmount(FulfillmentOption option)
        {
            // Returns nothing; any shipping change derived from the fulfillment option takes place
            // inside the provider.
            Provider().AddShippingAmount(option);
        }
    }
}
