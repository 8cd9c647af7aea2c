using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when the order's coupon code equals Code.
    /// </summary>
    public class CouponCode : Models.PromotionGoal
    {
        private string _code;
        private int _maxUses;

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code {
            get { return _code; }
            set { _code = value; }
        }
        public int MaxUses {
            get { return _maxUses; }
            set { _maxUses = value; }
        }

        /// <summary>
        /// Determines whether [is achieved] [the specified order].
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public override bool IsAchieved(Models.Order order)
        {
            // Orders without a coupon code never match.
            if (string.IsNullOrEmpty(order.CouponCode)) return false;
            
            // String == is ordinal and case-sensitive, so "SAVE10" does not match "save10".
            if (Code == order.CouponCode)
            {
                return true;
            }
            else
            {
                // A code that does not match stays on the order for the other promotions' goals.
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the goal.
        /// </summary>
        /// <value>
        /// The name of the goal.
        /// </value>
        public override string GoalName
        {
            get { return "CouponCode"; }
        }
    }
}
