#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using TelleNo.Models;
using belvoVel.Models;

#endregion

namespace TelleNo.Services.Orders
{
    using Address = TelleNo.Models.Address;
    using Transaction = TelleNo.Models.Transaction;
    /// <summary>
    /// Provides an abstract base class for all Order providers.
    /// </summary>
    public abstract class OrderProvider : ProviderBase
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public abstract Order GetOrder(Int32 orderId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        /// <returns></returns>
        public abstract Order GetOrder(Guid orderGuid);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public abstract Order AddShippingAddress(Address address);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public abstract Order AddBillingAddress(Address address);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="option"></param>
        public abstract void AddShippingAmount(FulfillmentOption option);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetAllOrders();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetAllOrders(String orderStatus);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetCurrentCustomerOrders();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetCustomerOrders(Guid userId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetCustomerOrders(String userName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetCustomerOrders(Guid userId, String orderStatus);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public abstract IEnumerable<Order> GetCustomerOrders(String userName, String orderStatus);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract Order GetCurrentCustomerOrder();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public abstract Order GetCurrentCustomerOrder(Guid userId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public abstract Order GetCurrentCustomerOrder(String userName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="oldUserName"></param>
        /// <param name="newUserName"></param>
        /// <returns></returns>
        public abstract Order MergeOrders(String oldUserName, String newUserName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <param name="orderDate"></param>
        /// <param name="orderStatus"></param>
        /// <param name="userName"></param>
        /// <param name="email"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="shippingPhone"></param>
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
        /// <param name="userIP"></param>
        /// <param name="shippingTrackingNumber"></param>
        /// <param name="numberOfPackages"></param>
        /// <param name="packagingNotes"></param>
        /// <param name="shipmentID"></param>
        /// <param name="createdOn"></param>
        /// <param name="createdBy"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        /// <returns></returns>
        public abstract Order CreateOrder(String orderNumber,
                                            DateTime orderDate, 
                                            String orderStatus,
                                            String userName, 
                                            String email, 
                                            String firstName, 
                                            String lastName, 
                                            String shippingPhone, 
                                            Nullable<Int32> fulfillmentOptionId, 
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
                                            String modifiedBy);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public abstract Order CreateOrder(Order order);
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public abstract void CancelOrder(Order order);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        public abstract void CancelOrder(Int32 orderId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        public abstract void CancelOrder(Guid orderGuid);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public abstract void DeleteOrder(Order order);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        public abstract void DeleteOrder(Int32 orderId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderGuid"></param>
        public abstract void DeleteOrder(Guid orderGuid);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public abstract void UpdateOrder(Order order);

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public abstract Transaction CommitOrder(Order order, 
                                                String transactionID, 
                                                Decimal transactionAmount,
                                                String transactionType);

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public abstract Transaction CommitOrder(String orderId, 
                                                String transactionID, 
                                                Decimal transactionAmount,
                                                String transactionType);

        /// <summary>
        /// Order.CommitOrder Overload.
        /// </summary>
        /// <param name="orderGuid"></param>
        /// <param name="transactionID"></param>
        /// <param name="transactionAmount"></param>
        /// <param name="transactionType"></param>
        /// <returns></returns>
        public abstract Transaction CommitOrder(Guid orderGuid, 
                                                String transactionID, 
                                                Decimal transactionAmount,
                                                String transactionType);

        /// <summary>
        /// Process credit card transaction for a given order
        /// </summary>
        /// <param name="order"></param>
        /// <param name="transType"></param>
        public abstract Transaction TransactOrder(Order order, TransactionType transType);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="order"></param>
        public abstract void RefundOrder(Order order);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLine"></param>
        /// <returns></returns>
        public abstract Int32 AddOrderLine(OrderLine orderLine);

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
        public abstract Int32 AddOrderLine(Int32 orderId, 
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
                                            String modifiedBy);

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
        public abstract Order AddOrderLine(Order order, 
                                            Product product,
                                            Int32 quantity, 
                                            Decimal taxAmount, 
                                            Decimal taxRate, 
                                            Decimal total);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLine"></param>
        public abstract void DeleteOrderLine(OrderLine orderLine);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLineId"></param>
        public abstract void DeleteOrderLine(Int32 orderLineId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderLineId"></param>
        /// <param name="quantity"></param>
        public abstract void UpdateOrderLineQuantity(Int32 orderLineId, Int32 quantity);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusID"></param>
        /// <returns></returns>
        public abstract OrderStatus GetOrderStatus(Int32 orderStatusID);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<OrderStatus> GetAllOrderStatus();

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
        public abstract OrderStatus AddOrderStatus(Int32 sortOrder,
                                                    String name,
                                                    DateTime createdOn,
                                                    String createdBy,
                                                    DateTime modifiedOn,
                                                    String modifiedBy);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusId"></param>
        public abstract void DeleteOrderStatus(Int32 orderStatusId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderStatusID"></param>
        /// <param name="sortOrder"></param>
        /// <param name="name"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        public abstract void UpdateOrderStatus(Int32 orderStatusID, 
                                                Int32 sortOrder,
                                                String name,
                                                DateTime modifiedOn,
                                                String modifiedBy);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public abstract IEnumerable<OrderNote> GetAllOrderNotes(Int32 orderId);
        
        /// <summary>
        /// Gets or sets a value indicating whether the order service is active or not.
        /// </summary>
        public abstract bool IsActive { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="discount"></param>
        public abstract void DeleteDiscount(Discount discount);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="couponCode"></param>
        public abstract void AssignCouponCode(String couponCode);
    }
}
