/*
 * One fulfillment option row in table elvavelFulfillmentOption. It holds a rate, a per-unit
 * amount, a service name and a zone, lower and upper limits for a band and for a total, and air,
 * ground and download flags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelFulfillmentOption")]
    [Serializable]
	public class FulfillmentOption
	{
		#region Public properties

		/// <summary>
		/// FulfillmentOptionID matches EF's class-name-plus-ID naming convention, so it becomes the
		/// primary key.
		/// </summary>
		public int FulfillmentOptionID { get; set; }

		public decimal Rate { get; set; }

		public decimal AmountPerUnit { get; set; }

		public string Service { get; set; }

		public int Zone { get; set; }

        public decimal LowerBandLimit { get; set; }

        public decimal UpperBandLimit { get; set; }

        public decimal LowerTotalLimit { get; set; }

        public decimal UpperTotalLimit { get; set; }

        public bool IsAirOnly { get; set; }

        public bool IsGroundOnly { get; set; }

        public bool IsDownloadOnly { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

		public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

		public string ModifiedBy { get; set; }

        /// <summary>
        /// Attributes is a public field, not a property, so EF maps no column for it.
        /// </summary>
        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        #endregion
    }
}
