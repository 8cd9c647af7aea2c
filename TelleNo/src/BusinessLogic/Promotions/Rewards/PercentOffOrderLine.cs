/*
 * Reward that adds a discount to each order line whose product ID matches the DiscountProductID
 * attribute, sized from the line total and the DiscountPercent attribute.
 */
using System;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    [Serializable]
    public class PercentOffOrderLine : Models.PromotionReward
    {
        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public override Models.Order Apply(Models.Order order)
        {
            // Both keys must be present, else the order is returned untouched.
            if (Attributes.ContainsKey("DiscountProductID") && Attributes.ContainsKey("DiscountPercent"))
            {
                foreach (var line in order.OrderLines)
                {
                    if (line.ProductID == Convert.ToInt32(Attributes["DiscountProductID"]))
                    {
                        var discount = new Models.Discount();
                        discount.OrderID = order.OrderID;
                        // The attribute multiplies the line total directly, with no division by
                        // 100 and no rounding, so it acts as a fraction: a total of 40 with 0.25
                        // gives 10.
                        discount.DiscountAmount = line.Total * Convert.ToDecimal(Attributes["DiscountPercent"]);
                        discount.DiscountType = Convert.ToString(Attributes["DiscountType"]);
                        discount.CreatedBy = this.Attributes.GetSafeString("CreatedBy");
                        discount.CreatedOn = this.Attributes.GetSafeDate("CreatedOn");
                        discount.ModifiedBy = this.Attributes.GetSafeString("ModifiedBy");
                        discount.ModifiedOn = this.Attributes.GetSafeDate("ModifiedOn");

                        //add to the order object
                        line.Discounts.Add(discount);
                    }
                }
            }
            return order;
        }

        public override string RewardName
        {
            get { return "PercentOffOrderLine"; }
        }
    }
}
