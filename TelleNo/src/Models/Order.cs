/*
 * Defines the order entity that Entity Framework maps to the elvavelOrder table, with navigation
 * properties to status, customer, fulfillment option, addresses, currency, lines, discounts,
 * transactions, notes and shipments. Money amounts live in private backing fields, and each getter
 * sends the value's string form through Util.ReturnCurrency before returning it. SubTotal,
 * DiscountAmount, OrderTotal and ItemsCount are derived from OrderLines and Discounts on every
 * read. Their setters either ignore the value or have it overwritten, so callers change these
 * totals by changing the collections. The weight and size totals add up each line's measure times
 * its quantity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http;
using System.Web;
using belvoVel;
using TelleNo.Services.Currency;

namespace TelleNo.Models
{
    /// <summary>
    /// Order header mapped to table elvavelOrder; lines, discounts, payments, notes and shipments hang
    /// off it as navigation collections.
    /// </summary>
    [Table("elvavelOrder")]
    public class Order
    {
        /// <summary>
        /// Backing fields for the money properties; the getters pass them through
        /// Util.ReturnCurrency instead of returning them directly, and every SubTotal read rewrites
        /// _subTotal.
        /// </summary>
        decimal _shippingAmount;
        decimal _handlingAmount;
        decimal _subTotal;
        decimal _taxAmount;
        decimal _taxRate;
        decimal _discountAmount;
        //-------------------------------------------------------
        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();

        //-------------------------------------------------------

        private IEnumerable<decimal> GetDiscountAmounts()
        {
            // Returns an empty list when Discounts is null or has no entries, so the Sum in
            // DiscountAmount yields 0 instead of failing.
            var lst = new List<decimal>();
            if (this.Discounts != null && this.Discounts.Count != 0)
            {
                foreach (Discount item in this.Discounts)
                {
                    lst.Add(item.DiscountAmount);
                }
            }
            return lst;
        }
        //-------------------------------------------------------
        public int OrderID
        {
            get;
            set;
        }

        public int OrderStatusID { get; set; }
        public virtual OrderStatus OrderStatus { get; set; }

        public Guid OrderGUID { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// The datetime2 column type keeps the full DateTime range and precision in SQL Server,
        /// which the older datetime type does not.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime OrderDate { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public virtual Customer Customer { get; set; }
        public int? FulfillmentOptionID { get; set; }
        public virtual FulfillmentOption FulfillmentOption { get; set; }
        public string CouponCode { get; set; }
        public int? CurrencyID { get; set; }
        public virtual Currency Currency { get; set; }
        public virtual ICollection<OrderLine> OrderLines { get; set; }
        public virtual ICollection<Discount> Discounts { get; set; }
        public virtual ICollection<OrderShipment> Shipments { get; set; }

        /// <summary>
        /// Both navigations target Address, so each nullable ID is bound to its own navigation by
        /// name; being nullable, either address may be absent.
        /// </summary>
        [ForeignKey("ShippingAddress")]
        public int? ShippingAddressID { get; set; }

        [ForeignKey("BillingAddress")]
        public int? BillingAddressID { get; set; }

        public virtual Address ShippingAddress { get; set; }

        public virtual Address BillingAddress { get; set; }

        public virtual ICollection<Transaction> Transactions { get; set; }

        public virtual ICollection<OrderNote> Notes { get; set; }

        public Guid? CheckoutStatus { get; set; }


        #region Constructors
        /// <summary>
        /// Only OrderLines and Discounts get empty collections here; Shipments, Transactions and
        /// Notes stay null until they are assigned or loaded.
        /// </summary>
        public Order()
        {
            this.OrderLines = new Collection<OrderLine>();
            this.Discounts = new Collection<Discount>();
            // Every new order starts in the currency CurrencyService reports as default, and
            // CurrencyID is copied from it so the key and the navigation agree.
            this.Currency = CurrencyService.GetDefaultCurrency();
            this.CurrencyID = this.Currency.CurrencyID;
        }
        #endregion
        #region CalculatedFields
        /// <summary>
        /// Shipping amount of order
        /// </summary>
        public decimal ShippingAmount
        {
            get
            {
                // The string goes to Util.ReturnCurrency by reference, but it is a local copy, so
                // the stored field keeps the value it was set to; the other money getters follow
                // the same pattern.
                string _shipping = _shippingAmount.ToString();
                return Util.ReturnCurrency(ref _shipping);

            }

            set { _shippingAmount = value; }

        }

        /// <summary>
        /// Handling amount of order
        /// </summary>
        public decimal HandlingAmount
        {
            get
            {
                string _handling = _handlingAmount.ToString();
                return Util.ReturnCurrency(ref _handling);

            }

            set { _handlingAmount = value; }

        }

        /// <summary>
        /// Subtotal of order lines
        /// </summary>
        public decimal SubTotal
        {
            get
            {

                // Recomputed from the lines on every read, so a value given to the setter lasts
                // only until the next get.
                string _sub = CalculateSubTotal().ToString();

                _subTotal = Util.ReturnCurrency(ref _sub);

                return _subTotal;

            }

            set { _subTotal = value; }
        }

        /// <summary>
        /// Total price of order 
        /// </summary>
        public decimal OrderTotal
        {
            get
            {
                // HandlingAmount is not part of this sum. Example: SubTotal 100, TaxAmount 8,
                // ShippingAmount 10 and DiscountAmount 5 give 113 before ReturnCurrency. The empty
                // setter lets assignments pass without effect.
                string _orderTotal = (SubTotal + TaxAmount + ShippingAmount - DiscountAmount).ToString();
                return Util.ReturnCurrency(ref _orderTotal);

            }
            set { }
        }

        /// <summary>
        /// Tax amount of order
        /// </summary>
        public decimal TaxAmount
        {
            get
            {
                string _tax = _taxAmount.ToString();
                return Util.ReturnCurrency(ref _tax);
            }
            set { _taxAmount = value; }
        }

        /// <summary>
        /// Tax rate of order
        /// </summary>
        public decimal TaxRate
        {
            get
            {
                string _taxrate = _taxRate.ToString();
                return Util.ReturnCurrency(ref _taxrate);
            }
            set { _taxRate = value; }
        }

        /// <summary>
        /// Amount of items for the order
        /// </summary>
        public int ItemsCount
        {
            get
            {
                // Quantities are summed as decimal and the total's string is parsed back to int,
                // so quantities 2 and 3 give "5" and then 5. An empty OrderLines returns 0 early,
                // and the empty setter discards assignments.
                decimal itemsAmount = 0;
                if (this.OrderLines.Count == 0)
                {
                    return 0;
                }
                else
                {
                    foreach (OrderLine item in this.OrderLines)
                    {
                        itemsAmount += Convert.ToDecimal(item.Quantity);
                    }
                }

                return Int32.Parse(itemsAmount.ToString());


            }

            set { }
        }

        /// <summary>
        /// Discount applied on order
        /// </summary>
        public decimal DiscountAmount
        {
            get
            {
                // Only order-level Discount entries are summed; discounts held on individual lines
                // are not counted here. The setter discards assignments, and an empty or null
                // Discounts gives 0.
                string _discount = GetDiscountAmounts().Sum().ToString();
                return Util.ReturnCurrency(ref _discount);
            }
            set { }

        }

        #endregion
        #region Non Db Fields

        public string SpecialInstructions { get; set; }

        public string ShippingTrackingNumber { get; set; }

        public int NumberOfPackages { get; set; }

        public string UserIP { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        #endregion

        #region Order Methods

        /// <summary>
        /// Calculates the subtotal of order items (only)
        /// </summary>
        public decimal CalculateSubTotal()
        {
            // Adds each line's LineTotal, which is Quantity times PricePaid rounded to the
            // culture's currency decimals, so tax, shipping and discounts are excluded. A null
            // OrderLines gives 0.
            decimal subTotal = 0;

            if (this.OrderLines != null)
            {

                foreach (OrderLine item in OrderLines)
                {
                    subTotal += item.LineTotal;
                }
            }
            else
            {
                subTotal = 0;
            }

            return subTotal;


        }

       

        /// <summary>
        /// Returns the total weight of the items in the order
        /// </summary>
        public decimal ItemsWeight
        {
            get
            {
                // Each LineWeight is Quantity times Weight, so two units at 1.5 plus one unit at 2
                // give 5.
                decimal _totalWeight = 0;
                foreach (OrderLine line in this.OrderLines)
                {
                    _totalWeight += line.LineWeight;
                }

                return _totalWeight;
            }

        }

        public decimal TotalWidth
        {
            get
            {
                // Width is multiplied by quantity and summed over all lines. For example, quantity
                // 2 at width 10 plus quantity 1 at width 4 gives 24.
                decimal _totalWidth = 0;
                decimal _qty = 0;
                decimal _width = 0;

                foreach (OrderLine line in this.OrderLines)
                {
                    _qty = Convert.ToDecimal(line.Quantity);
                    _width = line.Width;
                    _totalWidth = _totalWidth + (_qty * _width);
                }

                return _totalWidth;
            }

        }

        public decimal TotalHeight
        {
            get
            {
                // Same running sum as TotalWidth, using each line's Height.
                decimal _totalHeight = 0;
                decimal _qty = 0;
                decimal _height = 0;

                foreach (OrderLine line in this.OrderLines)
                {
                    _qty = Convert.ToDecimal(line.Quantity);
                    _height = line.Height;
                    _totalHeight = _totalHeight + (_qty * _height);
                }

                return _totalHeight;
            }

        }

        public decimal MaxLength
        {
            get
            {
                // Adds Quantity times Length over all lines, the same running sum as TotalWidth
                // rather than a largest value. For example, quantity 2 at length 10 plus quantity
                // 1 at length 5 gives 25.
                decimal _maxLength = 0;
                decimal _qty = 0;
                decimal _length = 0;

                foreach (OrderLine line in this.OrderLines)
                {
                    _qty = Convert.ToDecimal(line.Quantity);
                    _length = line.Length;
                    _maxLength = _maxLength + (_qty * _length);
                }

                return _maxLength;
            }

        }


        #endregion



    }
}
