/*
 * One discount record, mapped to table elvavelDiscount, that points to its order only through the
 * plain OrderID number, with no navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelDiscount")]
    [Serializable]
	public class Discount
	{
		#region Public properties

		public int DiscountID { get; set; }

		public string DiscountType { get; set; }

		public decimal DiscountAmount { get; set; }

		public int OrderID { get; set; }

        /// <summary>
        /// datetime2 accepts DateTime.MinValue, the default of an unset CreatedOn, which a SQL
        /// datetime column rejects.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }

		public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }

		public string ModifiedBy { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        #endregion
    }
}
