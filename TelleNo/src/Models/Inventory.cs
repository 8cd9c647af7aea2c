/*
 * Ties a product, by ProductID, to a free-form ProductAttributes string. With no Table attribute
 * its table name comes from context conventions, and the dates keep the default column type.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
	public class Inventory
	{
		#region Public properties

		public int InventoryID { get; set; }

		public int ProductID { get; set; }

		public string ProductAttributes { get; set; }

		public DateTime CreatedOn { get; set; }

		public string CreatedBy { get; set; }

		public DateTime? ModifiedOn { get; set; }

		public string ModifiedBy { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        #endregion
    }
}
