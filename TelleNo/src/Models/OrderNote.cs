using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using belvoVel;

namespace TelleNo.Models
{
    /// <summary>
    /// Free-text note on an order, mapped to elvavelOrderNote; OrderStatus is kept as text, not as a
    /// status ID.
    /// </summary>
    [Serializable]
    [Table("elvavelOrderNote")]
    public class OrderNote
    {
        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        public int OrderNoteID { get; set; }
        public string Note { get; set; }
        public int OrderID { get; set; }
        public string OrderStatus { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
    }
}
