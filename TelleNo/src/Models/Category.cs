/*
 * Entity for a named, described category stored in elvavelCategory, with creation and modification
 * audit fields like the other catalogue models.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TelleNo.Models
{
    [Table("elvavelCategory")]
    public class Category
    {
        /// <summary>
        /// This is the primary key by the Entity Framework naming convention of class name plus ID.
        /// </summary>
        public int CategoryID { get; set; }
        public string Name { get; set; }        
        public string Description { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();

    }
}
