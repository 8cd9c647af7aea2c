/*
 * Maps a product with its price, dimensions, attributes and audit fields to the elvavelProduct
 * table, rounding the price each time it is read.
 */
using belvoVel.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace TelleNo.Models
{
    [Table("elvavelProduct")]
    public class Product
    {
        /// <summary>
        /// Decimal places kept when Price is read; fixed at 2 here.
        /// </summary>
        private int currencyDecimals = 2;

        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public Currency Currency { get; set; }
        /// <summary>
        /// Stores the price exactly as it was set; rounding happens only in the getter.
        /// </summary>
        private decimal _price;
        public decimal Price
        {
            // Math.Round on a decimal rounds midpoints to even, so a stored 12.345 reads as 12.34
            // and 12.355 as 12.36.
            get { return Math.Round(_price, currencyDecimals); }
            set { _price = value; }
        }
        public string Description { get; set; }
        public string Content { get; set; }
        public decimal Weight { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }
        public List<string> ProductAttributes { get; set; }
        public string ImagePath { get; set; }
        public string ProductURL { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// A public field, so Entity Framework leaves it unmapped.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();
    }
}
