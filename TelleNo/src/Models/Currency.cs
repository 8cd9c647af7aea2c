/*
 * Entity for a currency with its ISO code, its text and HTML symbols and an exchange rate, stored
 * in elvavelCurrency with audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TelleNo.Models
{
    [Table("elvavelCurrency")]
    public class Currency
    {
        public int CurrencyID { get; set; }
        public string Name { get; set; }
        public string IsoCode { get; set; }
        public string Symbol { get; set; }
        public string HtmlSymbol { get; set; }
        /// <summary>
        /// Entity Framework maps decimal to decimal(18,2) by default, so stored rates keep two
        /// fractional digits unless the model sets another precision.
        /// </summary>
        public decimal ExchangeRate { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();



    }
}
