/*
 * Customer profile stored in elvavelCustomer, owning lists of addresses and orders.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelleNo.Models
{
    [Table("elvavelCustomer")]
    public class Customer
    {
        public int CustomerId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Virtual collections let Entity Framework lazily load a customer's addresses and orders
        /// when they are first read; Address points back through its Customer property.
        /// </summary>
        public virtual List<Address> Addresses { get; set; }
        public virtual List<Order> Orders { get; set; }

        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
    }
}
