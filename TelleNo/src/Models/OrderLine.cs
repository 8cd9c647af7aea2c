using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using belvoVel;
using TelleNo.Services.Currency;

namespace TelleNo.Models
{
    /// <summary>
    /// One product row of an order, mapped to table elvavelOrderLine and linked back through OrderID.
    /// </summary>
    [Table("elvavelOrderLine")]
    public class OrderLine
    {
        decimal _pricePaid;
        decimal _discountAmount;
        decimal _taxAmount;
        decimal _total;

        // additional way to round that takes CurrentCulture's CurrencyDecimalDigits into account
        // where "2" usually represents the number of decimal places.
        int currencyDecimals = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
        

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();

        public OrderLine()
        {
            // New lines default to the shop's default currency, with the ID kept in step with the
            // navigation property.
            this.Currency = CurrencyService.GetDefaultCurrency();
            this.CurrencyID = this.Currency.CurrencyID;
        }

        /// <summary>
        /// Quantity times price paid per unit, before tax and discounts, rounded to the culture's
        /// currency digits.
        /// </summary>
        public decimal LineTotal
        {
            // Example: 3 × 1.333 = 3.999, rounded to 2 digits gives 4.00.
            get {
                // qty * price paid per unit, no tax, no discounts
                decimal value = Convert.ToDecimal(this.Quantity) * this.PricePaid;
                // round the value back to a valid currency (e.g. if discounts result in weird fractional amounts)
                return System.Math.Round(value, this.currencyDecimals);
            }

        }

        public decimal LineWeight {
            get {
                // Quantity times unit weight; LineWeight is not rounded.
                return this.Quantity * this.Weight;
            }
        }



        /// <summary>
        /// Order line ID
        /// </summary>
        public int OrderLineID { get; set; }

        /// <summary>
        /// Order ID
        /// </summary>
        public int OrderID { get; set; }

        /// <summary>
        /// SKU
        /// </summary>
        public string Sku { get; set; }

        /// <summary>
        /// ProductID
        /// </summary>
        public int ProductID { get; set; }

        public int ProductVariantID { get; set; }

        /// <summary>
        /// ProductName
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// ProductDescription
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// ProductImage
        /// </summary>
        public string ProductImage { get; set; }

        /// <summary>
        /// ProductUrl
        /// </summary>
        public string ProductUrl { get; set; }

        /// <summary>
        /// Weight of line item
        /// </summary>
        public decimal Weight { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }

        /// <summary>
        /// Price paid for line item
        /// </summary>
        public decimal PricePaid
        {
            get
            {
                string _price = _pricePaid.ToString();
                // Reads return the price after Util.ReturnCurrency; the raw field keeps whatever
                // was assigned.
                return Util.ReturnCurrency(ref _price);
            }
     
            set
            {
                _pricePaid = value;
            }
        }

        /// <summary>
        /// Discount amount of line item (per unit)
        /// </summary>
        public decimal DiscountAmount
        {
            // Read-only; there is no setter, so the field keeps its default of 0 unless set inside
            // the class.
            get
            {
                string _discount = _discountAmount.ToString();
                return Util.ReturnCurrency(ref _discount);
            }      

        }

        /// <summary>
        /// Tax for this line item (per unit)
        /// </summary>
        public decimal TaxAmount
        {
            get
            {
                string _tax = _taxAmount.ToString();
                return Util.ReturnCurrency(ref _tax);
            }
            set
            {
                _taxAmount = value;
            }


        }


        /// <summary>
        /// Tax rate for this line item (per unit)
        /// </summary>
        public decimal TaxRate { get; set; }

        /// <summary>
        /// Total for this line item
        /// </summary>
        public decimal Total
        {
            get
            {
                // Total is stored, not computed from LineTotal, tax or discount; it only gets
                // currency formatting on read.
                string _total2 = Convert.ToString(this._total);
                return Util.ReturnCurrency(ref _total2);

            }

            set
            {
                _total = value;
            }

        }

        public int? CurrencyID { get; set; }
        public virtual Currency Currency { get; set; }
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Integer quantity used by LineTotal, LineWeight and the order's count and size sums.
        /// </summary>
        public int Quantity { get; set; }

        public virtual Order Order { get; set; }
        public virtual ICollection<Discount> Discounts { get; set; }

        public int ShipmentID { get; set; }

        #region Non Db Fields

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        #endregion

    }
}
