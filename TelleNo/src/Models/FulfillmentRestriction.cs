/*
 * One restriction row in table elvavelFulfillmentRestriction, pairing its key with a single
 * FulfillmentType value and the audit stamps.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelFulfillmentRestriction")]
    [Serializable]
	public class FulfillmentRestriction
	{
		#region Private variables

		private FulfillmentType _typeRestriction;
		#endregion

		#region Public properties

		public int FulfillmentRestrictionID { get; set; }

		public FulfillmentType TypeRestriction { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

		public string CreatedBy { get; set; }

        /// <summary>
        /// ModifiedOn is nullable while CreatedOn is not, so a row can carry no modification stamp.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

		public string ModifiedBy { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        #endregion
    }
}
