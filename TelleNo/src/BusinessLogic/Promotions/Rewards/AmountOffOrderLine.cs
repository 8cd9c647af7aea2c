/*
 * Reward that puts a fixed discount on each order line whose product ID matches the
 * DiscountProductID attribute, changing the given order in place and returning it.
 */
using System;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    [Serializable]
    public class AmountOffOrderLine : Models.PromotionReward
    {
        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public override Models.Order Apply(Models.Order order)
        {
            // Both keys must be present; otherwise the order comes back unchanged.
            if (Attributes.ContainsKey("DiscountProductID") && Attributes.ContainsKey("DiscountAmount"))
            {
                foreach (var line in order.OrderLines)
                {
                    // Every matching line gets its own discount, so two lines of the same product
                    // each receive the full amount.
                    if (line.ProductID == Convert.ToInt32(Attributes["DiscountProductID"]))
                    {
                        var discount = new Models.Discount();
                        discount.OrderID = order.OrderID;
                        // The amount is taken as it stands for each line, not multiplied by the
                        // line's quantity.
                        discount.DiscountAmount = Convert.ToDecimal(Attributes["DiscountAmount"]);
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
            get { return "AmountOffOrderLine"; }
        }
    }
}
