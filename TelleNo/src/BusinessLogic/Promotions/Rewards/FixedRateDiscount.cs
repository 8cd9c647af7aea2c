/*
 * Reward named FixedRateDiscount whose Apply always throws NotSupportedException, so applying it
 * to any order fails.
 */
using System;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    public class FixedRateDiscount : Models.PromotionReward
    {
        public override Models.Order Apply(Models.Order order)
        {
            throw new NotSupportedException();
        }

        public override string RewardName
        {
            get { return "FixedRateDiscount"; }
        }
    }
}
