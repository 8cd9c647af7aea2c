/*
 * Maps one payment transaction against an order to the elvavelTransaction table, recording the
 * gateway's identifier, the authorization code, the type, the amount and notes.
 */
using belvoVel.Models;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Serializable()]
    [Table("elvavelTransaction")]
    public class Transaction
    {
        public int TransactionID { get; set; }
        public string GatewayIdentifier { get; set; }
        public int OrderID { get; set; }
        public string AuthorizationCode { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// A free-form string; nothing here restricts its values.
        /// </summary>
        public string TransactionType { get; set; }
        public decimal Amount { get; set; }
        public string Notes { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// A public field, so Entity Framework does not map it to a column.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }

    public class TransactionType
    {
    }
}
