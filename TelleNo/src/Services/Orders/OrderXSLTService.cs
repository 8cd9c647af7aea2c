/*
 * Exposes OrderService calls as static methods that return XPathNavigator results, so orders,
 * statuses, notes and transactions can be read as XML, and cancels, deletes and updates can be
 * triggered. Each method that returns a navigator follows the same steps. It builds an empty
 * XmlDocument, opens a writer at its root through the navigator, serializes the OrderService
 * result into that writer and closes it before handing the navigator back. Order values go through
 * the private OrderSerializer, which converts them via JSON. Transaction, OrderStatus and
 * OrderNote values go through XmlSerializer with a fixed root name. The void methods forward their
 * arguments, after any GUID parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using TelleNo.Models;
using TelleNo.Services.Orders;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelleNo.Services.Orders
{
    using Transaction = TelleNo.Models.Transaction;
    /// <summary>
    /// Holds no state: every member is static and each reading call builds its own XmlDocument, so
    /// navigators from separate calls share no nodes.
    /// </summary>
    public class OrderXSLTService
    {
        /// <summary>
        /// Returns a navigator on the document node whose one child is an Order element; when
        /// OrderService hands back null, that element is written empty instead of being left out.
        /// </summary>
        public static XPathNavigator GetOrder(int orderId)
        {
            var xmldoc = new System.Xml.XmlDocument();
            // Created on the still-empty document, the navigator sits on the document node, so the
            // writer opened below adds the root element as its child and the returned navigator
            // starts above it.
            var navigator = xmldoc.CreateNavigator();

            // The writer from AppendChild finishes adding its nodes when it is closed, which is
            // why Close comes before the navigator is returned; the same three steps recur in
            // every reading method below.
            var xmlWriter = navigator.AppendChild();
            // Root name only: the order is written as one element, not as a list.
            var serializer = new OrderSerializer("Order");
            serializer.Serialize(xmlWriter, OrderService.GetOrder(orderId));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetOrderByGuid(string orderGuid)
        {
            // new Guid throws FormatException for text that is not a GUID and
            // ArgumentNullException for null, so bad input fails before any document is built or
            // OrderService is called; the other ByGuid methods parse the same way.
            var guid = new Guid(orderGuid);
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("Order");
            serializer.Serialize(xmlWriter, OrderService.GetOrder(guid));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetAllOrders()
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            // With Order as the item name, a list of two orders becomes one OrderCollection
            // element holding two Order elements; a null result gives an empty OrderCollection.
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetAllOrders());
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Builds the same OrderCollection shape as GetAllOrders(); orderStatus goes to
        /// OrderService unchanged.
        /// </summary>
        public static XPathNavigator GetAllOrders(string orderStatus)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetAllOrders(orderStatus));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCustomerOrders()
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            // Same collection shape as GetAllOrders(); no user argument is passed to OrderService
            // here.
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetCustomerOrders());
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// C# itself requires a distinct name here, since GetCustomerOrders(string userName)
        /// already has the one-string signature; the pair taking an order status below is split the
        /// same way.
        /// </summary>
        public static XPathNavigator GetCustomerOrdersByGuid(string userId)
        {
            var guid = new Guid(userId);
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetCustomerOrders(guid));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCustomerOrders(string userName)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetCustomerOrders(userName));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCustomerOrdersByGuid(string userId, string orderStatus)
        {
            var guid = new Guid(userId);
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetCustomerOrders(guid, orderStatus));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCustomerOrders(string userName, string orderStatus)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderCollection", "Order");
            serializer.Serialize(xmlWriter, OrderService.GetCustomerOrders(userName, orderStatus));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCurrentCustomerOrder()
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            // Single-order shape like GetOrder, so a null current order comes back as an empty
            // Order element.
            var serializer = new OrderSerializer("Order");
            serializer.Serialize(xmlWriter, OrderService.GetCurrentCustomerOrder());
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Named ByGuid because GetCurrentCustomerOrder(string userName) has the same signature.
        /// </summary>
        public static XPathNavigator GetCurrentCustomerOrderByGuid(string userId)
        {
            var guid = new Guid(userId);
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("Order");
            serializer.Serialize(xmlWriter, OrderService.GetCurrentCustomerOrder(guid));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetCurrentCustomerOrder(string userName)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("Order");
            serializer.Serialize(xmlWriter, OrderService.GetCurrentCustomerOrder(userName));
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Every argument is passed to OrderService.CreateOrder in the same order, and its result
        /// goes through the JSON route under an OrderId root instead of Order.
        /// </summary>
        public static XPathNavigator CreateOrder(string orderNumber, DateTime orderDate, int orderStatusId, string orderStatus, string userName, string email, string firstName, string lastName,
                                                 string shippingPhone, int fulfillmentOptionId, decimal shippingAmount, decimal handlingAmount, decimal taxAmount, decimal taxRate, string couponCodes,
                                                 decimal discountAmount, string specialInstructions, int shippingAddressID, int billingAddressID, string userIP, string shippingTrackingNumber, int numberOfPackages,
                                                 string packagingNotes, string shipmentID, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new OrderSerializer("OrderId");
            serializer.Serialize(xmlWriter, OrderService.CreateOrder(orderNumber, orderDate, orderStatusId, orderStatus, userName, email, firstName, lastName, shippingPhone, fulfillmentOptionId, shippingAmount,
                                                                     handlingAmount, taxAmount, taxRate, couponCodes, discountAmount, specialInstructions, shippingAddressID, billingAddressID, userIP, shippingTrackingNumber,
                                                                     numberOfPackages, packagingNotes, shipmentID, createdOn, createdBy, modifiedOn, modifiedBy));
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Nothing is returned to the caller; an exception thrown by OrderService propagates out of
        /// the call.
        /// </summary>
        public static void CancelOrder(int orderId)
        {
            OrderService.CancelOrder(orderId);
        }

        public static void CancelOrderByGuid(string orderGuid)
        {
            var guid = new Guid(orderGuid);

            OrderService.CancelOrder(guid);
        }

        public static void DeleteOrder(int orderId)
        {
            OrderService.DeleteOrder(orderId);
        }

        /// <summary>
        /// Named apart from DeleteOrder(int), as the other GUID readers and writers are: a stylesheet
        /// cannot call an extension method whose name and number of arguments are shared.
        /// </summary>
        public static void DeleteOrderByGuid(string orderGuid)
        {
            var guid = new Guid(orderGuid);

            OrderService.DeleteOrder(guid);
        }

        public static XPathNavigator CommitOrder(Order order, string transactionID, decimal transactionAmount, string transactionType)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            // Transaction goes through XmlSerializer rather than OrderSerializer, so its shape
            // under the Transaction root follows XmlSerializer's mapping of the type's public
            // members, with no JSON step.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (Transaction), new System.Xml.Serialization.XmlRootAttribute("Transaction"));
            serializer.Serialize(xmlWriter, OrderService.CommitOrder(order, transactionID, transactionAmount, transactionType));
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// orderId stays a string here and is passed on unparsed, unlike the int ids taken by
        /// GetOrder and CancelOrder.
        /// </summary>
        public static XPathNavigator CommitOrder(string orderId, string transactionID, decimal transactionAmount, string transactionType)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (Transaction), new System.Xml.Serialization.XmlRootAttribute("Transaction"));
            serializer.Serialize(xmlWriter, OrderService.CommitOrder(orderId, transactionID, transactionAmount, transactionType));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator CommitOrderByGuid(string orderGuid, string transactionID, decimal transactionAmount, string transactionType)
        {
            var guid = new Guid(orderGuid);
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (Transaction), new System.Xml.Serialization.XmlRootAttribute("Transaction"));
            serializer.Serialize(xmlWriter, OrderService.CommitOrder(guid, transactionID, transactionAmount, transactionType));
            xmlWriter.Close();

            return navigator;
        }

        public static void DeleteOrderLine(int orderLineId)
        {
            OrderService.DeleteOrderLine(orderLineId);
        }

        /// <summary>
        /// No range check is made here; a zero or negative quantity reaches OrderService as given.
        /// </summary>
        public static void UpdateOrderLineQuantity(int orderLineId, int quantity)
        {
            OrderService.UpdateOrderLineQuantity(orderLineId, quantity);
        }

        public static XPathNavigator GetOrderStatus(int orderStatusID)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            // OrderStatus, like Transaction, is written by XmlSerializer under a root of the same
            // name.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (OrderStatus), new System.Xml.Serialization.XmlRootAttribute("OrderStatus"));
            serializer.Serialize(xmlWriter, OrderService.GetOrderStatus(orderStatusID));
            xmlWriter.Close();

            return navigator;
        }

        public static XPathNavigator GetAllOrderStatus()
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (System.Collections.Generic.List<OrderStatus>), new System.Xml.Serialization.XmlRootAttribute("IEnumerable<Models.OrderStatus>"));
            // ToList is needed because the serializer was built for List<OrderStatus> and takes
            // only that type, whatever sequence type OrderService returns.
            serializer.Serialize(xmlWriter, OrderService.GetAllOrderStatus().ToList());
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Writes back the OrderStatus that OrderService returns from the add, in the same form as
        /// GetOrderStatus.
        /// </summary>
        public static XPathNavigator AddOrderStatus(int sortOrder, string name, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (OrderStatus), new System.Xml.Serialization.XmlRootAttribute("OrderStatus"));
            serializer.Serialize(xmlWriter, OrderService.AddOrderStatus(sortOrder, name, createdOn, createdBy, modifiedOn, modifiedBy));
            xmlWriter.Close();

            return navigator;
        }

        public static void DeleteOrderStatus(int orderStatusID)
        {
            OrderService.DeleteOrderStatus(orderStatusID);
        }

        public static void UpdateOrderStatus(int orderStatusID, int sortOrder, string name, DateTime modifiedOn, string modifiedBy)
        {
            OrderService.UpdateOrderStatus(orderStatusID, sortOrder, name, modifiedOn, modifiedBy);
        }

        public static XPathNavigator GetAllOrderNotes(int orderId)
        {
            var xmldoc = new System.Xml.XmlDocument();
            var navigator = xmldoc.CreateNavigator();

            var xmlWriter = navigator.AppendChild();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof (System.Collections.Generic.List<OrderNote>), new System.Xml.Serialization.XmlRootAttribute("IEnumerable<Models.OrderNote>"));
            // As with the status list, ToList turns the returned sequence into the List<OrderNote>
            // that the serializer requires.
            serializer.Serialize(xmlWriter, OrderService.GetAllOrderNotes(orderId).ToList());
            xmlWriter.Close();

            return navigator;
        }

        /// <summary>
        /// Writes an order, or a list of orders, under the given root element. XmlSerializer cannot
        /// write Order (its collections are interfaces, and Entity Framework hands out proxy
        /// subclasses), so the value goes through Json.NET as the Web API answers do (reference loops
        /// left out) and Json.NET's XML conversion. A list gives one itemName element per order, and
        /// each collection of an order one element per item, named after the collection (OrderLines).
        /// </summary>
        private class OrderSerializer
        {
            /// <summary>
            /// _rootName names the element around the whole result; _itemName, when not null, names
            /// each list entry and switches Serialize into collection mode.
            /// </summary>
            private readonly string _rootName;
            private readonly string _itemName;

            /// <summary>
            /// Leaving itemName out gives single-value mode, which is used for Order and OrderId
            /// results.
            /// </summary>
            public OrderSerializer(string rootName, string itemName = null)
            {
                _rootName = rootName;
                _itemName = itemName;
            }

            public void Serialize(XmlWriter writer, object value)
            {
                // No order gives an empty root element.
                if (value == null)
                {
                    writer.WriteElementString(_rootName, "");
                    return;
                }
                // With an item name, the value is wrapped as a one-key dictionary, so a list of
                // two orders becomes JSON of the form {"Order":[{...},{...}]} and each array entry
                // turns into its own Order element; without one, the order's own properties become
                // the top-level keys.
                var json = JsonConvert.SerializeObject(_itemName == null ? value : new Dictionary<string, object> { { _itemName, value } },
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                // DeserializeRootElementName wraps the top-level JSON object in an element of that
                // name, which XML needs because the object's several keys would otherwise give
                // several roots; EncodeSpecialCharacters makes keys with characters such as @, $
                // or # be encoded into the element name instead of being read as attributes or
                // directives.
                var converter = new XmlNodeConverter { DeserializeRootElementName = _rootName, EncodeSpecialCharacters = true };
                // Only the converted document's root element is copied into the caller's writer,
                // so the temporary document itself never reaches the result and the navigator's
                // document gets exactly one element.
                JsonConvert.DeserializeObject<XmlDocument>(json, converter).DocumentElement.WriteTo(writer);
            }
        }
    }
}
