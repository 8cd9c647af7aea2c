/*
 * Serializable entity that pairs a country code with its name in elvavelCountry; Entity Framework
 * does not map the Attributes field.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TelleNo.Models
{
    [Serializable()]
    [Table("elvavelCountry")]
    public class Country
    {
        public int CountryID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();

    }
}
