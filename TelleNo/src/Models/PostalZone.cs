/*
 * Maps a named postal zone and the countries it covers to the elvavelPostalZone table.
 */
using belvoVel.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Serializable()]
    [Table("elvavelPostalZone")]
    public class PostalZone
    {
        public int PostalZoneID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Country> Countries { get; set; }

        /// <summary>
        /// A public field rather than a property, so Entity Framework does not map it to a column.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }
}
