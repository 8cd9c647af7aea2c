/*
 * A named campaign with an enable flag and a Starts–Ends window that owns a list of Promotion
 * records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelMarketingCampaign")]
	public class MarketingCampaign
	{
		#region Public properties

		public int MarketingCampaignId { get; set; }

		public string Name { get; set; }

		public DateTime Starts { get; set; }

		public DateTime Ends { get; set; }

		public bool isEnabled { get; set; }

		/// <summary>
		/// Being virtual lets EF substitute a lazy-loading proxy, so Promotions may load on first
		/// access rather than with the campaign.
		/// </summary>
		public virtual List<Promotion> Promotions { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

		public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

		public string ModifiedBy { get; set; }

		#endregion
	}
}
