/*
 * Maps a customer's postal address to the elvavelAddress table, with flags for default billing and
 * shipping use and with audit fields for creation and change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TelleNo.Models
{
    [Table("elvavelAddress")]
    public class Address
    {
        public int AddressID { get; set; }
        public bool IsBillingDefault { get; set; }
        public bool IsShippingDefault { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        //FK
        public virtual Customer Customer { get; set; }

        //not FK
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string CountyState { get; set; }
        public string Country { get; set; }
        public string ZipCode { get; set; }

        /// <summary>
        /// datetime2 holds the full .NET DateTime range, so an unset value does not overflow as it
        /// would in SQL datetime.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// This is a public field, not a property, so Entity Framework does not map it to a column
        /// and it is not saved.
        /// </summary>
        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();

    }
}
