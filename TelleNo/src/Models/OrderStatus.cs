using belvoVel.Models;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    /// <summary>
    /// Attributes below is a public field rather than a property, so Entity Framework does not map
    /// it to a elvavelOrderStatus column.
    /// </summary>
    [Serializable()]
    [Table("elvavelOrderStatus")]
    public class OrderStatus
    {
        public int OrderStatusID { get; set; }
        public int SortOrder { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// datetime2 accepts the whole DateTime range; plain SQL datetime rejects years before
        /// 1753.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }
}
