/*
 * Maps a promotion to the elvavelPromotion table, tying it to one marketing campaign and to lists
 * of goals and rewards.
 */
using belvoVel.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelPromotion")]
    public class Promotion
    {
        public int PromotionId { get; set; }
        public string Name { get; set; }
        public bool isAllowedAdditional { get; set; }
        public bool isEnabled { get; set; }
        /// <summary>
        /// By Entity Framework naming convention, this is the foreign key for the MarketingCampaign
        /// navigation property below.
        /// </summary>
        public int MarketingCampaignId { get; set; }
        /// <summary>
        /// Virtual navigation properties allow Entity Framework to lazy-load the campaign, goals
        /// and rewards.
        /// </summary>
        public virtual MarketingCampaign MarketingCampaign { get; set; }
        public virtual List<PromotionGoal> Goals { get; set; }
        public virtual List<PromotionReward> Rewards { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
    }
}
