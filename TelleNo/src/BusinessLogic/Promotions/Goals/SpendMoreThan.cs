using System;

namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when the order subtotal is strictly above Amount.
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
            // Strictly greater: with Amount 50, a subtotal of exactly 50 fails and 50.01 passes.
            return order.SubTotal > Amount;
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
