using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using belvoVel.Models;

namespace TelleNo.Models
{
    /// <summary>
    /// Base of all promotion rewards, mapped to table elvavelPromotionReward; Apply changes the given
    /// order in place and returns it.
    /// </summary>
    [Table("elvavelPromotionReward")]
    [Serializable]
    public abstract class PromotionReward
    {
        /// <summary>
        /// Gets the name of the reward.
        /// </summary>
        /// <value>
        /// The name of the reward.
        /// </value>
        [NotMapped]
        public abstract string RewardName { get; }

        /// <summary>
        /// Gets or sets the pk.
        /// </summary>
        /// <value>
        /// The pk.
        /// </value>
        [Key]
        public int PromotionRewardID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the promotion id.
        /// </summary>
        /// <value>
        /// The promotion id.
        /// </value>
        public int PromotionId { get; set; }

        /// <summary>
        /// Gets or sets the promotion.
        /// </summary>
        /// <value>
        /// The promotion.
        /// </value>
        public virtual Promotion Promotion { get; set; }

        /// <summary>
        /// Gets or sets the starts.
        /// </summary>
        /// <value>
        /// The starts.
        /// </value>
        [Column(TypeName = "datetime2")]
        public DateTime? Starts { get; set; }

        /// <summary>
        /// Gets or sets the ends.
        /// </summary>
        /// <value>
        /// The ends.
        /// </value>
        [Column(TypeName = "datetime2")]
        public DateTime? Ends { get; set; }

        /// <summary>
        /// datetime2 as on the goal table, so DateTime.MinValue and full precision can be stored.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Nullable so a reward that was never modified needs no value.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public abstract Order Apply(Order order);

        /// <summary>
        /// A public field, so Entity Framework does not map it; rewards read loosely typed settings
        /// such as DiscountProductID and audit values from it.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }
}
