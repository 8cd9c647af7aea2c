/*
 * Exposes the shop's order operations as Web API endpoints: basket edits for the current customer,
 * addresses, coupons and shipping choice, plus order lookups, notes and status changes by order
 * id. Most actions parse the posted JSON dynamically, call the static order, catalogue, address
 * and messaging services, and may then run a named workflow. That workflow always runs after the
 * change, against a freshly loaded current order. Status changes attach an OrderNote and save the
 * order; moving an order to status 4 also emails the customer an OrderShipped message.
 */
using belvoVel.Models;
using belvoVel.Services;
using belvoVel.Services.Messaging;
using belvoVel.Services.Security;
using belvoVel.Services.WorkFlows;
using TelleNo.BusinessLogic.Messaging;
using TelleNo.Models;
using TelleNo.Services.Address;
using TelleNo.Services.Catalogue;
using TelleNo.Services.Orders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace TelleNo.Controllers.api
{
    public class OrderWebServiceController : ApiController
    {
        // POST api/orderwebservice/addorderline
        [HttpPost]
        public Order AddOrderLine(JObject json)
        {
            // Unlike the other actions, the arguments arrive as a JSON string inside the
            // "jsonArguments" property and are parsed a second time. A missing or non-numeric
            // quantity fails on the Int32 assignment below.
            dynamic obj = JsonConvert.DeserializeObject(json["jsonArguments"].ToString());
            string sku = obj.sku;
            string workflow = obj.executeWorkflow;
            Int32 quantity = obj.quantity;
            DataTypeAttributes attributes = new DataTypeAttributes();
            // Attributes are re-serialized and read back as a plain dictionary so
            // DataTypeAttributes can import them; the SKU and these attributes together select the
            // product variant.
            string attributesString = JsonConvert.SerializeObject(obj.attributes);

            attributes.Import(JsonConvert.DeserializeObject<Dictionary<string, object>>(attributesString));

            var product = CatalogueService.GetProductBySku(sku, attributes);

            if (product != null)
            {
                var order = OrderService.GetCurrentCustomerOrder();

                // Both amounts come from the unit price. For example, with Price 10, quantity 3
                // and TaxRate 0.25, the fourth argument is 10×3×0.25 = 7.5 and the last is 10×3 =
                // 30.
                OrderService.AddOrderLine(order, product, quantity, product.Price * quantity * order.TaxRate, order.TaxRate, product.Price * quantity);

                if (!string.IsNullOrEmpty(workflow))
                    ExecuteWorkflow(workflow);

                // The order is loaded again, so the response includes both the new line and
                // anything the workflow changed.
                return OrderService.GetCurrentCustomerOrder();
            }
            else
            {
                // An unknown SKU or attribute combination ends the request with an exception and
                // adds no line.
                throw new Exception("Product is null, check that the attributes and sku data coming from the client is correct");
            }
        }

        // POST api/orderwebservice/UpdateOrderLineQuantity
        [HttpPost]
        public void UpdateOrderLineQuantity(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            int orderLineId = obj.orderLineId;
            int quantity = obj.quantity;
            string workflow = obj.executeWorkflow;
            // The order line is addressed only by its id. The quantity is passed through
            // unchecked, so zero or negative values are left to OrderService.
            OrderService.UpdateOrderLineQuantity(orderLineId, quantity);

            if (!string.IsNullOrEmpty(workflow))
                ExecuteWorkflow(workflow);
        }

        // POST api/orderwebservice/DeleteOrderLine
        [HttpPost]
        public void DeleteOrderLine(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            int orderLineId = obj.orderLineId;
            // The line is deleted before the workflow runs, so the workflow sees the order without
            // it.
            OrderService.DeleteOrderLine(orderLineId);
            string workflow = obj.executeWorkflow;

            if (!string.IsNullOrEmpty(workflow))
                ExecuteWorkflow(workflow);
        }

        // POST api/orderwebservice/AddShippingAddress
        [HttpPost]
        public Order AddShippingAddress(JObject json)
        {
            // CreateAddress stores the address first; the stored copy is then attached to the
            // current customer's order.
            return OrderService.AddShippingAddress(CreateAddress(json));
        }

        // POST api/orderwebservice/AddBillingAddress
        [HttpPost]
        public Order AddBillingAddress(JObject json)
        {
            return OrderService.AddBillingAddress(CreateAddress(json));
        }

        // GET api/orderwebservice/GetCurrentCustomerOrder
        [HttpGet]
        public Order GetCurrentCustomerOrder()
        {
            return OrderService.GetCurrentCustomerOrder();
        }

        // GET api/orderwebservice/GetCurrentCustomerOrders
        [HttpGet]
        public IEnumerable<Order> GetCurrentCustomerOrders()
        {
            return OrderService.GetCustomerOrders();
        }

        // POST api/orderwebservice/AssignCouponCode
        [HttpPost]
        public void AssignCouponCode(JObject json)
        {
            // A blank or missing coupon code does nothing at all, and the workflow is skipped as
            // well.
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            string workflow = obj.executeWorkflow;
            string promocode = obj.couponCode;
            if (!string.IsNullOrEmpty(promocode))
            {
                OrderService.AssignCouponCode(promocode);
                if (!string.IsNullOrEmpty(workflow))
                    ExecuteWorkflow(workflow);
            }
        }

        // GET api/orderwebservice/GetAllOrders
        [HttpGet]
        public IEnumerable<Order> GetAllOrders()
        {
            return OrderService.GetAllOrders();
        }


        // POST api/orderwebservice/GetAllOrders
        [HttpPost]
        public IEnumerable<Order> GetAllOrders(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            string orderStatus = obj.orderStatus;

            return OrderService.GetAllOrders(orderStatus);
        }



        // POST api/orderwebservice/AddNewOrderNote
        [HttpPost]
        public void AddNewOrderNote(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            int orderID = obj.orderID;
            string note = obj.note;
            // The client's "selected" flag decides whether the customer is emailed; it is
            // converted from whatever JSON type it arrives as.
            bool sendEmail = Convert.ToBoolean(obj.selected);

            var order = OrderService.GetOrder(orderID);
            var orderNote = new OrderNote
            {
                Note = note,
                OrderID = order.OrderID,
                OrderStatus = order.OrderStatus.Name,
                CreatedBy = "OrderWebService",
                CreatedOn = DateTime.Now
            };

            order.Notes.Add(orderNote);
            OrderService.UpdateOrder(order);

            if (sendEmail)
                MessagingService.sendMessage(order.Email, "ordernote", GenerateDictionary.OrderNote(order.OrderGUID, note));
        }

        // GET api/orderwebservice/GetOrderById
        [HttpGet]
        public Order GetOrderById(int orderId)
        {
            return OrderService.GetOrder(orderId);
        }

        // GET api/orderwebservice/GetAllOrderStatus
        [HttpGet]
        public IEnumerable<OrderStatus> GetAllOrderStatus()
        {
            return OrderService.GetAllOrderStatus();
        }

        // POST api/orderwebservice/SetFulfillmentOption
        [HttpPost]
        public void SetFulfillmentOption(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());
            // Only the option id and rate are taken from the client. The rate is used as sent and
            // is not looked up again here.
            var fulfillmentOption = new FulfillmentOption
            {
                FulfillmentOptionID = obj.shippingOption.FulfillmentOptionID,
                Rate = obj.shippingOption.Rate
            };

            string workflow = obj.executeWorkflow;
            OrderService.AddShippingAmount(fulfillmentOption);

            if (!string.IsNullOrEmpty(workflow))
            {
                ExecuteWorkflow(workflow);
            }
        }

        // POST api/orderwebservice/DispatchOrders
        [HttpPost]
        public bool DispatchOrders(JArray json)
        {
            // Expects an array of objects that each carry an OrderID.
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());

            // Orders are handled one at a time. If one fails, the orders before it stay saved and
            // their customers have already been emailed.
            foreach (var item in obj)
            {
                Order order = OrderService.GetOrder(Convert.ToInt32(item.OrderID));
                // The id and the status object are both set so they stay consistent when the order
                // is saved.
                order.OrderStatusID = 4;
                order.OrderStatus = OrderService.GetOrderStatus(4);

                var orderNote = new OrderNote
                {
                    Note = "Order Shipped :" + DateTime.Now,
                    OrderID = order.OrderID,
                    OrderStatus = order.OrderStatus.Name,
                    CreatedBy = "OrderWebService",
                    CreatedOn = DateTime.Now
                };

                order.Notes.Add(orderNote);
                OrderService.UpdateOrder(order);

                var arguments = GenerateDictionary.OrderShipped(order.OrderGUID);
                MessagingService.sendMessage(order.Email, "OrderShipped", arguments);
            }

            // Returns true whenever the loop finishes; any failure surfaces as an exception
            // instead.
            return true;
        }

        // POST api/orderwebservice/DispatchOrder
        [HttpPost]
        public bool DispatchOrder(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());

            // Reads "OrderID" with this exact casing, while UpdateOrderStatus reads "orderID".
            int orderId = obj.OrderID;


            var order = OrderService.GetOrder(orderId);
            order.OrderStatusID = 4;
            order.OrderStatus = OrderService.GetOrderStatus(4);

            var orderNote = new OrderNote
            {
                Note = "Order Shipped :" + DateTime.Now,
                OrderID = order.OrderID,
                OrderStatus = order.OrderStatus.Name,
                CreatedBy = "OrderWebService",
                CreatedOn = DateTime.Now
            };

            order.Notes.Add(orderNote);
            OrderService.UpdateOrder(order);

            var arguments = GenerateDictionary.OrderShipped(order.OrderGUID);
            MessagingService.sendMessage(order.Email, "OrderShipped", arguments);

            return true;
        }

        // POST api/orderwebservice/UnDispatchOrders
        [HttpPost]
        public bool UnDispatchOrders(JArray json)
        {
            // Reverses DispatchOrders by setting each order to status 3. No note is added and no
            // message is sent.
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());

            foreach (var item in obj)
            {
                Order order = OrderService.GetOrder(Convert.ToInt32(item.OrderID));
                order.OrderStatusID = 3;
                order.OrderStatus = OrderService.GetOrderStatus(3);

                OrderService.UpdateOrder(order);
            }

            return true;
        }

        // POST api/orderwebservice/UpdateOrderStatus
        [HttpPost]
        public bool UpdateOrderStatus(JObject json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json.ToString());

            int orderId = obj.orderID;
            int orderStatusId = obj.orderStatusID;

            var order = OrderService.GetOrder(orderId);

            // If the requested status equals the current one, nothing is saved and the method
            // returns false. That lets the caller tell a real change from a no-op.
            if (order.OrderStatusID != orderStatusId)
            {
                order.OrderStatusID = orderStatusId;
                order.OrderStatus = OrderService.GetOrderStatus(orderStatusId);

                var orderNote = new OrderNote
                {
                    Note = "Order Status Updated:" + DateTime.Now,
                    OrderID = order.OrderID,
                    OrderStatus = order.OrderStatus.Name,
                    CreatedBy = "OrderWebService",
                    CreatedOn = DateTime.Now
                };

                order.Notes.Add(orderNote);
                OrderService.UpdateOrder(order);

                // Only a change to status 4 notifies the customer, the same as the dispatch
                // actions. Other status changes are recorded only as a note.
                if (orderStatusId == 4)
                {
                    var arguments = GenerateDictionary.OrderShipped(order.OrderGUID);
                    MessagingService.sendMessage(order.Email, "OrderShipped", arguments);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Stores the posted address (an Address as the postcode lookup answers it, with names and
        /// phone) as a new address of the current user.
        /// </summary>
        private Address CreateAddress(JObject json)
        {
            // The posted JSON maps directly onto Address properties. The user and creation fields
            // are then overwritten on the server, so client values for them are ignored.
            var address = json.ToObject<Address>();
            address.UserName = SecurityService.GetCurrentUser();
            address.CreatedOn = DateTime.Now;
            address.CreatedBy = address.UserName;

            // Returns the Address that AddressService gives back, which is what the add-address
            // actions pass on to OrderService.
            return AddressService.CreateAddress(address);
        }

        /// <summary>
        /// Runs the named workflow against the current customer's order. It is called only after a
        /// change has been made, so the workflow works on the updated order.
        /// </summary>
        private void ExecuteWorkflow(string workflow)
        {
            var order = OrderService.GetCurrentCustomerOrder();
            var args = new ProviderArguments();
            var arguments = new Dictionary<string, object>();
            // Workflow providers find the order under the key "order".
            arguments.Add("order", order);
            args.Import(arguments);

            WorkFlowService.Execute(workflow, args);
        }

    }
}
