using System;

namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when the order subtotal is strictly above the "amount" attribute.
    /// </summary>
    public class SpendMoreThan : Models.PromotionGoal
    {
        private decimal _amount;

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>
        /// The amount.
        /// </value>
        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        /// <summary>
        /// Determines whether [is achieved] [the specified order].
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public override bool IsAchieved(Models.Order order)
        {
            // Without an "amount" attribute the goal never matches.
            if (Attributes.ContainsKey("amount"))
            {
                int requiredAmount = Convert.ToInt32(Attributes["amount"]);
                // Strictly greater: with amount 50, a subtotal of exactly 50 fails and 50.01
                // passes.
                return order.SubTotal > requiredAmount;
            }
                return false;
        }

        /// <summary>
        /// Gets the name of the goal.
        /// </summary>
        /// <value>
        /// The name of the goal.
        /// </value>
        public override string GoalName
        {
            get { return "SpendMoreThan"; }
        }
    }
}
