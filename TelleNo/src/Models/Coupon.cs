/*
 * Coupon code with a use limit, linked to a promotion only by the plain integer PromotionId,
 * without a navigation property.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TelleNo.Models
{
    [Table("elvavelCoupon")]
    public class Coupon
    {
        public int CouponId { get; set; }
        public string Code { get; set; }
        public int MaxUses { get; set; }
        public int PromotionId { get; set; }
    }
}
