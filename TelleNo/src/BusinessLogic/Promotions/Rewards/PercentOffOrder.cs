/*
 * Reward that adds one order-level discount worth DiscountPercent percent of the order total,
 * rounded to two places, with audit fields copied from Attributes.
 */
using System;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    [Serializable]
    public class PercentOffOrder : Models.PromotionReward
    {
        #region Fields (1)

        /// <summary>
        /// Held as a whole-number percentage, since Apply divides it by 100: 10 means ten percent.
        /// </summary>
        private decimal _discountPercent;

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Gets or sets the discount percent.
        /// </summary>
        /// <value>
        /// The discount percent.
        /// </value>
        public decimal DiscountPercent
        {
            get { return _discountPercent; }
            set { _discountPercent = value; }
        }

        #endregion Properties

        #region Methods (1)

        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public override Models.Order Apply(Models.Order order)
        {
            // A zero percentage adds no discount and returns the order unchanged.
            if (DiscountPercent != 0 && DiscountPercent!=0.0m)
            {
                //create a discount for a percentage of the order total
                var discount = new Models.Discount();
                discount.OrderID = order.OrderID;
                // Based on OrderTotal, not SubTotal; e.g. a total of 59.99 at 15 percent gives
                // 8.9985, which rounds to 9.00.
                discount.DiscountAmount = Math.Round((order.OrderTotal * (DiscountPercent / 100)), 2);
                discount.DiscountType = "PercentOffOrder";
                discount.CreatedBy = this.Attributes.GetSafeString("CreatedBy");
                discount.CreatedOn = this.Attributes.GetSafeDate("CreatedOn");
                discount.ModifiedBy = this.Attributes.GetSafeString("ModifiedBy");
                discount.ModifiedOn = this.Attributes.GetSafeDate("ModifiedOn");

                // Added to the order's own discount list rather than to any line.
                order.Discounts.Add(discount);
            }
            return order;
        }

        public override string RewardName
        {
            get { return "PercentOffOrder"; }
        }

        #endregion Methods
    }
}
