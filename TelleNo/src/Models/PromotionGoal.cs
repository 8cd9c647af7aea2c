using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using belvoVel.Models;

namespace TelleNo.Models
{
    /// <summary>
    /// Base of all promotion goals, mapped to table elvavelPromotionGoal; each subclass decides from an
    /// order whether the promotion's condition is met.
    /// </summary>
    [Table("elvavelPromotionGoal")]
    public abstract class PromotionGoal
    {
        /// <summary>
        /// Gets the name of the goal.
        /// </summary>
        /// <value>
        /// The name of the goal.
        /// </value>
        [NotMapped]
        public abstract string GoalName { get; }

        /// <summary>
        /// Gets or sets the pk.
        /// </summary>
        /// <value>
        /// The pk.
        /// </value>
        [Key]
        public int PromotionGoalID { get; set; }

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
        /// Gets or sets the starts.
        /// </summary>
        /// <value>
        /// The starts.
        /// </value>
        public DateTime? Starts { get; set; }

        /// <summary>
        /// Gets or sets the ends.
        /// </summary>
        /// <value>
        /// The ends.
        /// </value>
        public DateTime? Ends { get; set; }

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
        /// datetime2 can hold DateTime.MinValue and full precision, while SQL datetime rejects
        /// years before 1753.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedOn, so a goal that was never modified needs no value.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets the is achieved.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>True/False</returns>
        public abstract bool IsAchieved(Order order);

        /// <summary>
        /// A public field, not a property, so Entity Framework does not map it; it holds loosely
        /// typed settings that some goals read instead of typed properties.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }
}
