using System;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    /// <summary>
    /// Adds one fixed-amount discount to the whole order.
    /// </summary>
    [Serializable]
    public class AmountOffOrder : Models.PromotionReward
    {
        private decimal _discountAmount;

        /// <summary>
        /// Gets or sets the discount amount.
        /// </summary>
        /// <value>
        /// The discount amount.
        /// </value>
        public decimal DiscountAmount
        {
            get { return _discountAmount; }
            set { _discountAmount = value; }
        }

        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public override Models.Order  Apply(Models.Order order)
        {
            // A zero amount adds no record; each call on the same order adds another discount.
            if (DiscountAmount != 0 && DiscountAmount!=0.0m)
            {
                //apply a discount of a fixed amount of the order
                var discount = new Models.Discount();
                discount.OrderID = order.OrderID;
                discount.DiscountAmount = DiscountAmount;
                discount.DiscountType = "AmountOffOrder";
                // Audit fields come from Attributes, not from this reward's own CreatedBy and
                // CreatedOn properties.
                discount.CreatedBy = this.Attributes.GetSafeString("CreatedBy");
                discount.CreatedOn = this.Attributes.GetSafeDate("CreatedOn");
                discount.ModifiedBy = this.Attributes.GetSafeString("ModifiedBy");
                discount.ModifiedOn = this.Attributes.GetSafeDate("ModifiedOn");
                //add to the order object
                order.Discounts.Add(discount);
            }
            // Returns the same order instance it changed, so Apply calls can be chained.
            return order;
        }

        public override string RewardName
        {
            get { return "AmountOffOrder"; }
        }
    }
}
