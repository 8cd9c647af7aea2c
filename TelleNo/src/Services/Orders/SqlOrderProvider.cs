/*
 * Stores orders, order lines, statuses, notes and discounts through Entity Framework as the
 * SQL-backed order provider. Every member goes through one DbContext kept in the current web
 * request's items, so entities loaded by one call stay tracked for later calls in the same
 * request. GetCurrentCustomerOrder finds the customer's open basket or creates one. The methods
 * that change a basket's lines, coupon or shipping amount first delete its discounts and then
 * save, and the line methods then call FulfillmentService.ApplyShipping. Before saving, many
 * methods mark an order's or line's Currency as Unchanged, so Entity Framework treats it as an
 * existing row rather than a new one to insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelleNo.Models;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using belvoVel.Services;
using TelleNo.Services.Currency;
using belvoVel.Services.Security;
using TelleNo.Services.Orders;
using TelleNo.Services.Fulfillment;
using belvoVel;
using belvoVel.Services.WorkFlows;

namespace TelleNo.Services.Orders
{
    using Address = TelleNo.Models.Address;
    using Transaction = TelleNo.Models.Transaction;
    internal class SqlOrderProvider : OrderProvider
    {
        public override bool IsActive { get; set; }

        /// <summary>
        /// Context over the eight order-related tables. Its connection string comes from
        /// configuration when it is constructed, not from a constructor argument.
        /// </summary>
        public class dbContext : DbContext
        {
            public dbContext()
            {
                // Each new context depends on the lookup in connectionString() to reach the
                // database.
                this.Database.Connection.ConnectionString = connectionString();
            }

            public DbSet<Order> Orders { get; set; }
            public DbSet<OrderLine> OrderLines { get; set; }
            public DbSet<OrderStatus> OrderStatuses { get; set; }
            public DbSet<OrderNote> OrderNotes { get; set; }
            public DbSet<Address> Addresses { get; set; }
            public DbSet<TelleNo.Models.Currency> Currencies { get; set; }
            public DbSet<Discount> Discounts { get; set; }
            public DbSet<Transaction> Transactions { get; set; }
            
            /// <summary>
            /// Adds no mapping of its own beyond what the base builder does.
            /// </summary>
            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
            }
            
            /// <summary>
            /// Resolves the connection string in two steps: first the provider's parameter, then
            /// the named entry in the connection strings section.
            /// </summary>
            static string connectionString()
            {
                var services = ProviderUtils.GetServiceSection();
                var connections = ProviderUtils.GetConnectionStrings();

                // The provider entry is always read under the fixed key "sqlOrderProvider",
                // whatever name Initialize was given. Its connectionStringName parameter names the
                // connection string to use.
                string connStringName = services.OrderProviders["sqlOrderProvider"].Parameters["connectionStringName"];

                return connections[connStringName].ConnectionString;
            }

        }

        /// <summary>
        /// One context per HTTP request. The first access creates it and stores it in
        /// HttpContext.Current.Items under "cxtOrder", and later accesses in the same request
        /// return that same instance. It needs a live HttpContext.Current. Because the context is
        /// shared, each SaveChanges writes every pending change tracked by any method in the
        /// request, not only the caller's.
        /// </summary>
        private dbContext Db
        {
            get
            {
                if (System.Web.HttpContext.Current.Items.Contains("cxtOrder") == false)
                {
                    System.Web.HttpContext.Current.Items.Add("cxtOrder", new dbContext());
                }

                return (dbContext)System.Web.HttpContext.Current.Items["cxtOrder"];
            }
        }

        /// <summary>
        /// Order query that eager-loads lines, discounts, shipments, both addresses, currency,
        /// transactions, notes, status and customer. Lists built from it carry those navigation
        /// properties without further queries.
        /// </summary>
        private IQueryable<Order> DbOrdersIncludes {
            get {
                return Db.Orders.Include(x => x.OrderLines).Include(x => x.Discounts).Include(x => x.Shipments).Include(x => x.BillingAddress)
                    .Include(x => x.ShippingAddress).Include(x => x.Currency).Include(x => x.Transactions).Include(x => x.Notes)
                    .Include(x => x.OrderStatus).Include(x => x.Customer);
            }
        }

        /// <summary>
        /// Removes every discount on an order. Each DeleteDiscount call saves at once, so changes
        /// that other methods left pending on the shared context are written along with the first
        /// discount removed. With no discounts nothing is saved here, and the caller's own
        /// SaveChanges does the writing.
        /// </summary>
        private void DeleteOrderDiscounts(Order order)
        {
            // The currency is marked Unchanged before any deletion, so the saves inside
            // DeleteDiscount do not insert the order's currency as a new row.
            Db.Entry(order.Currency).State = System.Data.Entity.EntityState.Unchanged;
            
            if (order.Discounts != null && order.Discounts.Count > 0)
            {
                // ToList copies the collection first, because removing a tracked discount can also
                // take it out of order.Discounts while the loop is walking it.
                foreach (var item in order.Discounts.ToList())
                {
                    DeleteDiscount(item);
                }
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // Verify configuration
            if (config == null)
                throw new ArgumentNullException("config");

            // An empty or null name falls back to "sqlOrderProvider".
            if (String.IsNullOrEmpty(name))
                name = "sqlOrderProvider";

            // Add a default description attribute if one does not exist or is empty
            if (String.IsNullOrEmpty(config["description"]))
            {
                // NameValueCollection.Add appends to an existing key instead of replacing it. A
                // present but empty description is therefore removed first, leaving a single
                // value.
                config.Remove("description");
                config.Add("description", "Sql Entity Order Provider");
            }

            base.Initialize(name, config);            
        }

        /// <summary>
        /// Find returns an instance already tracked by the request's context without querying;
        /// otherwise it loads the order. An unknown ID gives null, and no navigation properties are
        /// eager-loaded.
        /// </summary>
        public override Order GetOrder(int orderId)
        {
            return Db.Orders.Find(orderId);
        }

        public override Order GetOrder(Guid orderGuid)
        {
            // Single throws when no order has the GUID, or more than one does, unlike the ID
            // overload, which returns null.
            return Db.Orders.Single(o => o.OrderGUID == orderGuid);
        }

        public override IEnumerable<Order> GetAllOrders()
        {
            // ToList runs the query here, so the caller gets a filled list rather than a live
            // query.
            return DbOrdersIncludes.ToList();
        }

        public override IEnumerable<Order> GetAllOrders(string orderStatus)
        {
            // Filters on the status's name and materializes the result immediately.
            return DbOrdersIncludes.Where(o => o.OrderStatus.Name.Equals(orderStatus, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public override IEnumerable<Order> GetCurrentCustomerOrders()
        {
            // The signed-in user's name comes from SecurityService and must equal the order's
            // UserName exactly.
            string uName = SecurityService.GetCurrentUser();
            return DbOrdersIncludes.Where(o => o.UserName == uName).ToList();
        }

        public override IEnumerable<Order> GetCustomerOrders(Guid userId)
        {
            // Maps the membership user ID to a user name, because orders are matched on UserName,
            // not on a user ID.
            var uName = System.Web.Security.Membership.GetUser(userId).UserName;
            return DbOrdersIncludes.Where(o => o.UserName == uName).ToList();
        }

        public override IEnumerable<Order> GetCustomerOrders(string userName)
        {
            return DbOrdersIncludes.Where(o => o.UserName == userName).ToList();
        }

        /// <summary>
        /// Unlike the list-returning overloads, this returns an unexecuted query without eager
        /// loads, so it runs against the request's context each time it is enumerated. A null or
        /// empty status leaves the filter off and yields all of the user's orders.
        /// </summary>
        public override IEnumerable<Order> GetCustomerOrders(Guid userId, string orderStatus)
        {
            var uName = System.Web.Security.Membership.GetUser(userId).UserName;

            var query = from o in Db.Orders
                        where o.UserName == uName
                        select o;

            if (string.IsNullOrEmpty(orderStatus) == false) query = query.Where(o => o.OrderStatus.Name == orderStatus);
            return query;
        }

        /// <summary>
        /// Same query shape as the overload above, with the user name given directly instead of
        /// looked up.
        /// </summary>
        public override IEnumerable<Order> GetCustomerOrders(string userName, string orderStatus)
        {
            var query = from o in Db.Orders
                        where o.UserName == userName
                        select o;

            if (string.IsNullOrEmpty(orderStatus) == false) query = query.Where(o => o.OrderStatus.Name == orderStatus);
            return query;
        }

        /// <summary>
        /// Resolves the signed-in user's name and delegates, so a basket may be created as a side
        /// effect.
        /// </summary>
        public override Order GetCurrentCustomerOrder()
        {
            var uName = SecurityService.GetCurrentUser();
            return GetCurrentCustomerOrder(uName);
        }

        public override Order GetCurrentCustomerOrder(Guid userId)
        {
            var uName = System.Web.Security.Membership.GetUser(userId).UserName;
            return GetCurrentCustomerOrder(uName);
        }

        /// <summary>
        /// Returns the user's first order with status ID 1, with its lines loaded, or creates and
        /// saves a new one when none exists. Callers always get an order back, and the coupon,
        /// address and shipping methods below rely on that.
        /// </summary>
        public override Order GetCurrentCustomerOrder(string userName)
        {
            var order = Db.Orders.Include("OrderLines")
                .FirstOrDefault(o => o.UserName == userName && o.OrderStatusID == 1);

            
            if (order == null)
            {
                // The new order takes the first status the database returns from the unsorted
                // OrderStatuses set. CreateOrder then looks that status up again by its name.
                OrderStatus os = GetAllOrderStatus().FirstOrDefault();

                // A known customer supplies the email and names. Both branches use a random order
                // number, the request's client IP, -1 for both address IDs so neither is set, one
                // package, and the user as creator and modifier.
                var customer = Customer.CustomerService.GetCustomerByUserName(userName);
                var ipAddress = System.Web.HttpContext.Current.Request.UserHostAddress;

                //Create a new order, filled with the customer's details if the customer exists
                if (customer != null)
                {
                    order = CreateOrder(belvoVel.Util.GetRandomString(),
                                        DateTime.Now,
                                        os.Name,
                                        userName,
                                        customer.Email,
                                        customer.FirstName,
                                        customer.LastName,
                                        "",
                                        null,
                                        0,
                                        0,
                                        0,
                                        0,
                                        "",
                                        0,
                                        "",
                                        -1,
                                        -1,
                                        ipAddress,
                                        "",
                                        1,
                                        "",
                                        "",
                                        DateTime.Now,
                                        userName,
                                        DateTime.Now,
                                        userName);
                }
                else
                {

                    // Unknown or anonymous users get the same order with empty email and name
                    // fields.
                    order = CreateOrder(belvoVel.Util.GetRandomString(),
                                        DateTime.Now,
                                        os.Name,
                                        userName,
                                        "",
                                        "",
                                        "",
                                        "",
                                        null,
                                        0,
                                        0,
                                        0,
                                        0,
                                        "",
                                        0,
                                        "",
                                        -1,
                                        -1,
                                        ipAddress,
                                        "",
                                        1,
                                        "",
                                        "",
                                        DateTime.Now,
                                        userName,
                                        DateTime.Now,
                                        userName);
                }
            }

            return order;
        }

        /// <summary>
        /// Builds a new order from the given values and saves it at once, so the returned order is
        /// already stored. The status is looked up by name with Single, so the name must match
        /// exactly one OrderStatuses row. Address IDs of -1 leave the address unset; any other
        /// value is stored as given.
        /// </summary>
        public override Order CreateOrder(string orderNumber, DateTime orderDate, string orderStatus, string userName, string email, string firstName, string lastName, string shippingPhone,
                                          int? fulfillmentOptionId, decimal shippingAmount, decimal handlingAmount, decimal taxAmount, decimal taxRate, string couponCodes, decimal discountAmount, string specialInstructions, 
                                          int shippingAddressID, int billingAddressID, string userIP, string shippingTrackingNumber, int numberOfPackages, string packagingNotes, string shipmentID, DateTime createdOn, string createdBy, 
                                          DateTime modifiedOn, string modifiedBy)
        {
            var newOrder = new Order();

            var os = Db.OrderStatuses.Single(os2 => os2.Name == orderStatus);
            
            // Keeps adding the order from also inserting its currency as a new row.
            Db.Entry(newOrder.Currency).State = System.Data.Entity.EntityState.Unchanged;

            newOrder.OrderGUID = Guid.NewGuid();
            newOrder.OrderNumber = orderNumber;
            newOrder.OrderDate = orderDate;
            newOrder.OrderStatus = os;
            newOrder.UserName = userName;

            newOrder.Email = email;
            newOrder.FirstName = firstName;
            newOrder.LastName = lastName;

            newOrder.FulfillmentOptionID = fulfillmentOptionId;
            newOrder.ShippingAmount = shippingAmount;
            newOrder.HandlingAmount = handlingAmount;

            newOrder.TaxAmount = taxAmount;
            newOrder.TaxRate = taxRate;

            newOrder.SpecialInstructions = specialInstructions;

            // With Customer null, adding the order inserts no customer row alongside it.
            newOrder.Customer = null;

            if (shippingAddressID != -1) newOrder.ShippingAddressID = shippingAddressID;
            if (billingAddressID != -1) newOrder.BillingAddressID = billingAddressID;

            newOrder.ShippingTrackingNumber = shippingTrackingNumber;
            newOrder.NumberOfPackages = numberOfPackages;
            newOrder.UserIP = userIP;

            newOrder.CreatedOn = createdOn;
            newOrder.CreatedBy = createdBy;
            newOrder.ModifiedOn = modifiedOn;
            newOrder.ModifiedBy = modifiedBy;

            Db.Orders.Add(newOrder);
            Db.SaveChanges();
            return newOrder;
        }

        /// <summary>
        /// Saves an order built by the caller. The order and its new related entities are inserted,
        /// while the currency, marked Unchanged first, is linked rather than inserted.
        /// </summary>
        public override Order CreateOrder(Order ord)
        {
            Db.Entry(ord.Currency).State = System.Data.Entity.EntityState.Unchanged;

            Db.Orders.Add(ord);
            Db.SaveChanges();

            return ord;
        }

        /// <summary>
        /// Find loads the tracked instance by ID, and that instance is the one changed and saved.
        /// Single throws unless exactly one status is named "Cancelled".
        /// </summary>
        public override void CancelOrder(Order order)
        {
            var o = Db.Orders.Find(order.OrderID);

            OrderStatus os = Db.OrderStatuses.Single(os2 => os2.Name == "Cancelled");
            o.OrderStatus = os;

            // Marking the order Modified writes all of its columns, not only the status.
            Db.Entry(o).State = System.Data.Entity.EntityState.Modified;

            Db.SaveChanges();
        }

        /// <summary>
        /// Same steps as the overload above, keyed by the order ID.
        /// </summary>
        public override void CancelOrder(int orderId)
        {
            var o = Db.Orders.Find(orderId);

            OrderStatus os = Db.OrderStatuses.Single(os2 => os2.Name == "Cancelled");
            o.OrderStatus = os;

            Db.Entry(o).State = System.Data.Entity.EntityState.Modified;

            Db.SaveChanges();
        }

        public override void CancelOrder(Guid orderGuid)
        {
            // Single throws if the GUID matches no order or more than one.
            var o = Db.Orders.Single(o2 => o2.OrderGUID == orderGuid);

            OrderStatus os = Db.OrderStatuses.Single(os2 => os2.Name == "Cancelled");
            o.OrderStatus = os;
            
            Db.Entry(o).State = System.Data.Entity.EntityState.Modified;
            
            Db.SaveChanges();
        }

        /// <summary>
        /// Looks the order up again by ID so the removed instance is the one tracked here. The
        /// removal is saved at once.
        /// </summary>
        public override void DeleteOrder(Order order)
        {
            var o = Db.Orders.Find(order.OrderID);
            Db.Orders.Remove(o);
            Db.SaveChanges();
        }

        public override void DeleteOrder(int orderId)
        {
            var o = Db.Orders.Find(orderId);
            Db.Orders.Remove(o);
            Db.SaveChanges();
        }

        public override void DeleteOrder(Guid orderGuid)
        {
            var o = Db.Orders.Single(o2 => o2.OrderGUID == orderGuid);
            Db.Orders.Remove(o);
            Db.SaveChanges();
        }

        /// <summary>
        /// Saves the given order and its currency as modified. An empty GUID gets a fresh one
        /// first. With no discounts and a zero discount amount, the coupon code is cleared, so a
        /// code that produced no discount is not kept.
        /// </summary>
        public override void UpdateOrder(Order order)
        {
            if (order.OrderGUID == Guid.Empty)
            {
                order.OrderGUID = Guid.NewGuid();
            }

            // order.Discounts must be loaded and non-null here, because Count is read directly.
            if (order.Discounts.Count == 0 && order.DiscountAmount == 0)
            {
                order.CouponCode = null;
            }

            Db.Entry(order).State = System.Data.Entity.EntityState.Modified;
            // Unlike the other methods, this marks the currency Modified, so its row is written
            // back as well.
            Db.Entry(order.Currency).State = System.Data.Entity.EntityState.Modified;
            
            Db.SaveChanges();
        }

        /// <summary>
        /// Records a payment for an order once. If the order has no transactions yet, the
        /// transaction ID is non-empty and the amount equals OrderTotal exactly, the method adds a
        /// transaction and a "Payment Received" note, moves the status to "Payment Received",
        /// resets OrderDate to now and lets UpdateOrder save it all. If the order already has a
        /// transaction, the first one is returned and no new one is created. In any other case the
        /// unsaved Transaction built at the start is returned with its default values.
        /// </summary>
        public override Transaction CommitOrder(Order order, string transactionID, decimal transactionAmount, string transactionType)
        {

            Transaction transaction = new Transaction();

            //first look to se if the order already has a transaction -- don't want dups.
            if (order.Transactions.Count() == 0)
            {
                                
                //check to see if there is even a transaction to use to commit order
                if (string.IsNullOrEmpty(transactionID) == false)
                {
                    //is the grand total enough for the transaction amount?
                    if (order.OrderTotal == transactionAmount)
                    {
                        // Decimal equality decides the check above: an OrderTotal of 49.90 matches
                        // 49.9 and passes, while 49.89 fails and nothing is recorded.
                        transaction.OrderID = order.OrderID;
                        transaction.Amount = order.OrderTotal;
                        transaction.TransactionType = transactionType;
                        // The transaction time is UTC, while the OrderDate set below uses local
                        // time.
                        transaction.TransactionDate = DateTime.UtcNow;
                        transaction.AuthorizationCode = transactionID;

                        OrderNote note = new OrderNote();
                        note.Note = "Payment received and applied";
                        note.OrderID = order.OrderID;
                        note.OrderStatus = "Payment Received";

                        // Single throws unless exactly one status is named "Payment Received". If
                        // it throws, nothing has been saved yet.
                        OrderStatus os = Db.OrderStatuses.Single(os2 => os2.Name == "Payment Received");

                        order.OrderStatus = os;
                        order.OrderDate = DateTime.Now;

                        order.Transactions.Add(transaction);
                        order.Notes.Add(note);
                        UpdateOrder(order);

                        bool orderCompletedFlag = false;
                        string trackingNumber = "";

                        foreach (OrderLine o in order.OrderLines)
                        {
                        }

                        var tokens = new Dictionary<string, string>();

                        tokens.Add("", "");
                    }
                }
            }
            else
            {
                // An order that already has a transaction returns its first one, so repeated calls
                // do not add a second payment.
                transaction = order.Transactions.First();
            }

            return transaction;

        }

        public override Transaction CommitOrder(string orderId, string transactionID, decimal transactionAmount, string transactionType)
        {
            return null;
        }

        public override Transaction CommitOrder(Guid orderGuid, string transactionID, decimal transactionAmount, string transactionType)
        {
            return null;
        }

        public override Transaction TransactOrder(Order order, TransactionType transType)
        {
            return null;
        }

        public override void RefundOrder(Order order)
        {
        }

        /// <summary>
        /// Create a new line item for an active order - Need to be able to add product to order
        /// before a load of products exist.
        /// </summary>
        public override int AddOrderLine(OrderLine orderLine)
        {
            // The line is inserted when its ID is 0 and updated otherwise. When the order has
            // discounts, the saves inside DeleteDiscount write the line too; the SaveChanges below
            // covers the case with none. Shipping is then applied to orderLine.Order, the
            // navigation property, not to the order looked up by ID.
            Db.Entry(orderLine.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(orderLine).State = orderLine.OrderLineID == 0 ? System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;

            // GetOrder uses Find, so the order comes from the request's context if it is already
            // loaded there.
            var order = GetOrder(orderLine.OrderID);
            DeleteOrderDiscounts(order);

            Db.SaveChanges();

            FulfillmentService.ApplyShipping(orderLine.Order);

            return orderLine.OrderLineID;
        }

        /// <summary>
        /// Builds a line from the given values and adds it to the order with that ID. The creation
        /// and modification stamps take the current time and the user from SecurityService.
        /// </summary>
        public override int AddOrderLine(int orderID, string sku, int productID, string productName, string productDescription, string productImage, string productUrl, decimal weight, decimal width, decimal height, decimal length, string downloadUrl, int quantity, decimal pricePaid, decimal discount, decimal taxAmount, decimal taxRate, decimal total, string currency, int shipmentID, belvoVel.Models.DataTypeAttributes attributes, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
        {

            var userName = SecurityService.GetCurrentUser();
            var order = Db.Orders.Find(orderID);

            var orderLine = new OrderLine();

            // The order is marked Unchanged so the save inserts the new line without rewriting the
            // order row.
            Db.Entry(order).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(orderLine.Currency).State = System.Data.Entity.EntityState.Unchanged;

            orderLine.OrderID = orderID;
            orderLine.ProductID = productID;
            orderLine.ProductName = productName;
            orderLine.ProductDescription = productDescription;
            // The currency is resolved from its ISO code through CurrencyService.
            orderLine.Currency = CurrencyService.GetCurrencyByIso(currency);
            orderLine.ProductImage = productImage;
            orderLine.ProductUrl = productUrl;
            orderLine.Sku = sku;
            orderLine.Quantity = quantity;
            orderLine.Weight = weight;
            orderLine.Width = width;
            orderLine.Height = height;
            orderLine.Length = length;
            orderLine.PricePaid = pricePaid;
            orderLine.TaxAmount = taxAmount;
            orderLine.TaxRate = taxRate;
            orderLine.Total = total;
            orderLine.Attributes = attributes;

            orderLine.CreatedOn = DateTime.Now;
            orderLine.CreatedBy = userName;
            orderLine.ModifiedOn = DateTime.Now;
            orderLine.ModifiedBy = userName;

            // The new line is added, the order's discounts are removed, and the result is saved
            // before shipping is applied to the order.
            Db.OrderLines.Add(orderLine);
            DeleteOrderDiscounts(order);
            Db.SaveChanges();

            FulfillmentService.ApplyShipping(order);

            return orderLine.OrderLineID;
        }
        /// <summary>
        /// Adds a product to an order. If a line with the same SKU is already there, its quantity
        /// is increased through UpdateOrderLineQuantity, so on that path the line's tax and total
        /// come from its stored price, not from the arguments. The SKU match is exact, only the
        /// first matching line counts, and order.OrderLines must be loaded.
        /// </summary>
        public override Order AddOrderLine(Order order, TelleNo.Models.Product product, int quantity, decimal taxAmount, decimal taxRate, decimal total)
        {
            var userName = SecurityService.GetCurrentUser();

            //Check to see if order line already exists --if so add the quantity to it
            var existingOrderLine = order.OrderLines.Where(l => l.Sku == product.Sku).FirstOrDefault();

            Db.Entry(order.Currency).State = System.Data.Entity.EntityState.Unchanged;

            if (existingOrderLine != null)
            {
                // The added quantity is repriced as a quantity change, which also removes discounts
                // and applies shipping again.
                UpdateOrderLineQuantity(existingOrderLine.OrderLineID, existingOrderLine.Quantity + quantity);

                return order;
            }
            else
            {
                // The new line copies the product's details. PricePaid is the product's current
                // Price, while the tax and total are the caller's values.
                var orderLine = new OrderLine();
                orderLine.OrderID = order.OrderID;
                orderLine.ProductID = product.ProductID;
                orderLine.ProductName = product.Name;
                orderLine.ProductDescription = product.Description;
                // The line's currency is fetched by the order's currency ID and marked Unchanged
                // below, so saving links the line to the existing currency row.
                orderLine.Currency = CurrencyService.GetCurrency(order.Currency.CurrencyID);
                orderLine.Sku = product.Sku;
                orderLine.Quantity = quantity;
                orderLine.Weight = product.Weight;
                orderLine.Width = product.Width;
                orderLine.Height = product.Height;
                orderLine.Length = product.Length;
                orderLine.PricePaid = product.Price;
                orderLine.ProductID = product.ProductID;
                orderLine.ProductImage = product.ImagePath;
                orderLine.ProductName = product.Name;
                orderLine.ProductUrl = product.ProductURL;
                orderLine.TaxAmount = taxAmount;
                orderLine.TaxRate = taxRate;
                orderLine.Total = total;
                orderLine.Attributes = product.Attributes;

                orderLine.CreatedOn = DateTime.Now;
                orderLine.CreatedBy = userName;
                orderLine.ModifiedOn = DateTime.Now;
                orderLine.ModifiedBy = userName;

                Db.Entry(orderLine.Currency).State = System.Data.Entity.EntityState.Unchanged;
                // The line is added through the order's collection, so saving inserts it under the
                // order's ID.
                order.OrderLines.Add(orderLine);
                
                DeleteOrderDiscounts(order);
                Db.SaveChanges();

                FulfillmentService.ApplyShipping(order);

                return order;
            }
        }

        /// <summary>
        /// Removes the given line, clears the parent order's discounts, saves, and then applies
        /// shipping to that order again. The line must be tracked by the request's context for
        /// Remove to accept it.
        /// </summary>
        public override void DeleteOrderLine(OrderLine orderLine)
        {

            Db.Entry(orderLine.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.OrderLines.Remove(orderLine);

            // The order is read after Remove using the line's OrderID, which is still set on the
            // removed object.
            var order = GetOrder(orderLine.OrderID);
            DeleteOrderDiscounts(order);

            Db.SaveChanges();

            FulfillmentService.ApplyShipping(order);
        }

        /// <summary>
        /// Works like the overload above but loads the line by ID first. It also saves a second
        /// time after ApplyShipping.
        /// </summary>
        public override void DeleteOrderLine(int orderLineId)
        {
            var ol = Db.OrderLines.Find(orderLineId);

            Db.Entry(ol.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.OrderLines.Remove(ol);

            var order = GetOrder(ol.OrderID);
            DeleteOrderDiscounts(order);

            Db.SaveChanges();

            FulfillmentService.ApplyShipping(order);
            // Saves the zero shipping charge ApplyShipping sets on the order when no lines are left.
            Db.SaveChanges();
        }

        /// <summary>
        /// Sets a line's quantity and reprices it from its stored PricePaid and TaxRate. For
        /// example, PricePaid 10, quantity 3 and TaxRate 0.2 give Total 30 and TaxAmount 6. The
        /// order is marked Unchanged so only the line row is updated; then discounts are removed,
        /// the change is saved and shipping is applied again. A quantity of zero keeps the line
        /// with zero totals rather than deleting it.
        /// </summary>
        public override void UpdateOrderLineQuantity(int orderLineId, int quantity)
        {
            var userName = SecurityService.GetCurrentUser();
            var orderLine = Db.OrderLines.Find(orderLineId);

            Db.Entry(orderLine.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(orderLine.Order).State = System.Data.Entity.EntityState.Unchanged;

            // TaxRate is applied here as a fraction of the line total.
            orderLine.TaxAmount = orderLine.PricePaid * quantity * orderLine.TaxRate;
            orderLine.Total = orderLine.PricePaid * quantity;
            orderLine.Quantity = quantity;
            orderLine.ModifiedOn = DateTime.Now;
            orderLine.ModifiedBy = userName;

            Db.Entry(orderLine).State = System.Data.Entity.EntityState.Modified;

            var order = GetOrder(orderLine.OrderID);
            DeleteOrderDiscounts(order);

            Db.SaveChanges();

            FulfillmentService.ApplyShipping(order);
        }

        /// <summary>
        /// Find returns null for an unknown status ID.
        /// </summary>
        public override OrderStatus GetOrderStatus(int orderStatusID)
        {
            return Db.OrderStatuses.Find(orderStatusID);
        }

        public override IEnumerable<OrderStatus> GetAllOrderStatus()
        {
            // Returns the DbSet itself, unsorted. Each enumeration queries the database, and
            // callers get the statuses in whatever order it returns them.
            return Db.OrderStatuses;
        }

        /// <summary>
        /// Inserts a status with the given sort order, name and audit values, saving at once. Names
        /// are not checked for duplicates here, and the lookups elsewhere use Single by name, which
        /// throws once two rows share a name.
        /// </summary>
        public override OrderStatus AddOrderStatus(int sortOrder, string name, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
        {
            OrderStatus os = new OrderStatus();
            os.SortOrder = sortOrder;
            os.Name = name;

            os.CreatedOn = createdOn;
            os.CreatedBy = createdBy;
            os.ModifiedOn = modifiedOn;
            os.ModifiedBy = modifiedBy;

            Db.OrderStatuses.Add(os);
            Db.SaveChanges();

            return os;
        }

        public override void DeleteOrderStatus(int orderStatusID)
        {
            // The found status is removed and the removal saved at once; an unknown ID yields null
            // from Find.
            var os = Db.OrderStatuses.Find(orderStatusID);
            Db.OrderStatuses.Remove(os);
            Db.SaveChanges();
        }

        /// <summary>
        /// Renaming a status affects every lookup by name in this class, such as "Cancelled" and
        /// "Payment Received".
        /// </summary>
        public override void UpdateOrderStatus(int orderStatusID, int sortOrder, string name, DateTime modifiedOn, string modifiedBy)
        {
            var os = Db.OrderStatuses.Find(orderStatusID);

            os.SortOrder = sortOrder;
            os.Name = name;

            os.ModifiedOn = modifiedOn;
            os.ModifiedBy = modifiedBy;

            Db.Entry(os).State = System.Data.Entity.EntityState.Modified;
            Db.SaveChanges();
        }

        public override IEnumerable<OrderNote> GetAllOrderNotes(int orderId)
        {
            // A deferred query: the notes are read from the database only when the result is
            // enumerated.
            return Db.OrderNotes.Where(n => n.OrderID == orderId);
        }

        /// <summary>
        /// Stores a coupon code on the current user's basket and removes its existing discounts. No
        /// discount amount is calculated here.
        /// </summary>
        public override void AssignCouponCode(string couponCode)
        {
            var order = GetCurrentCustomerOrder();
            order.CouponCode = couponCode;

            Db.Entry(order.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(order).State = System.Data.Entity.EntityState.Modified;

            // Because DeleteDiscount saves, the coupon change is written at the first deletion
            // when discounts exist; the final save covers the case with none.
            DeleteOrderDiscounts(order);

            Db.SaveChanges();
        }

        /// <summary>
        /// Merges the open basket of oldUserName into that of newUserName, deletes the old basket
        /// and returns the merged one. Both baskets come from GetCurrentCustomerOrder, so either
        /// may be created just to be compared.
        /// </summary>
        public override Order MergeOrders(string oldUserName, string newUserName)
        {
            Order oldOrder = GetCurrentCustomerOrder(oldUserName);
            Order newOrder = GetCurrentCustomerOrder(newUserName);

            // An empty old basket adds nothing, and a basket merged into itself (the member signing
            // in again) is the same order, so the new basket is returned as it stands.
            if (oldOrder.ItemsCount == 0 || oldOrder.OrderID == newOrder.OrderID)
            {
                return newOrder;
            }

            if (newOrder.ItemsCount == 0)
            {
                // When the new basket is empty, it takes over the old lines and coupon code, and
                // the old order's collection is cleared so those lines are not deleted with it.
                newOrder.OrderLines = oldOrder.OrderLines.ToList();
                newOrder.CouponCode = oldOrder.CouponCode;
                oldOrder.OrderLines.Clear();
            }
            else
            {
                // ToList copies the lines because some are removed from oldOrder.OrderLines inside
                // the loop. Example: old holds A×2 and B×1, new holds A×1; A becomes 3 and is
                // repriced, B moves over, and the old A line goes with the old order.
                foreach (OrderLine orderline in oldOrder.OrderLines.ToList())
                {
                    // SKUs already in the new basket have their quantities added and their old
                    // lines are deleted with the old order; other lines move over.
                    var existingOrderLine = newOrder.OrderLines.Where(l => l.Sku == orderline.Sku).FirstOrDefault();

                    if (existingOrderLine != null)
                    {
                        existingOrderLine.Quantity = existingOrderLine.Quantity + orderline.Quantity;
                        // Repriced as UpdateOrderLineQuantity does.
                        existingOrderLine.TaxAmount = existingOrderLine.PricePaid * existingOrderLine.Quantity * existingOrderLine.TaxRate;
                        existingOrderLine.Total = existingOrderLine.PricePaid * existingOrderLine.Quantity;
                    }
                    else
                    {
                        oldOrder.OrderLines.Remove(orderline);
                        newOrder.OrderLines.Add(orderline);
                    }

                }
            }

            // The new basket's currency is attached first, so the save in DeleteOrder does not
            // insert a copy of it. DeleteOrder looks the order up again by ID and saves, so the
            // old basket is gone before the new one is written.
            Db.Entry(newOrder.Currency).State = System.Data.Entity.EntityState.Unchanged;
            DeleteOrder(oldOrder);

            // Marking the order Modified writes the merged basket's columns in this save.
            Db.Entry(newOrder).State = System.Data.Entity.EntityState.Modified;
            Db.SaveChanges();

            // As when lines are added, shipping is worked out after the save, and then the "basket"
            // workflow works tax and discounts out on the merged order and saves it.
            FulfillmentService.ApplyShipping(newOrder);
            ProviderArguments args = new ProviderArguments();
            // The workflow receives the order in a dictionary under the key "order".
            var values = new Dictionary<string, object> { { "order", newOrder } };
            args.Import(values);
            WorkFlowService.Execute("basket", args);

            return newOrder;

        }

        #region shipping

        /// <summary>
        /// Sets the basket's shipping address ID, saves, and returns the basket read again through
        /// GetCurrentCustomerOrder, which reuses the request's context. The address must already
        /// exist with its AddressID set.
        /// </summary>
        public override Order AddShippingAddress(Address address)
        {
            Order o = GetCurrentCustomerOrder();
            o.ShippingAddressID = address.AddressID;

            Db.Entry(o.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(o).State = System.Data.Entity.EntityState.Modified;
            Db.SaveChanges();

            return GetCurrentCustomerOrder();
        }

        /// <summary>
        /// Same steps as AddShippingAddress, for the billing address.
        /// </summary>
        public override Order AddBillingAddress(Address address)
        {
            Order o = GetCurrentCustomerOrder();
            o.BillingAddressID = address.AddressID;

            Db.Entry(o.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(o).State = System.Data.Entity.EntityState.Modified;
            Db.SaveChanges();

            return GetCurrentCustomerOrder();
        }

        /// <summary>
        /// Records the chosen fulfillment option and uses its Rate as ShippingAmount, then removes
        /// the basket's discounts and saves.
        /// </summary>
        public override void AddShippingAmount(FulfillmentOption option)
        {
            var order = GetCurrentCustomerOrder();

            order.FulfillmentOptionID = option.FulfillmentOptionID;
            order.ShippingAmount = option.Rate;

            Db.Entry(order.Currency).State = System.Data.Entity.EntityState.Unchanged;
            Db.Entry(order).State = System.Data.Entity.EntityState.Modified;

            DeleteOrderDiscounts(order);

            Db.SaveChanges();
        }

        #endregion


        #region discount

        /// <summary>
        /// Each call removes one discount and saves immediately, so DeleteOrderDiscounts issues one
        /// save per discount. The discount must be tracked by this context.
        /// </summary>
        public override void DeleteDiscount(TelleNo.Models.Discount discount)
        {
            Db.Discounts.Remove(discount);
            Db.SaveChanges();
        }

        #endregion

    }

}
