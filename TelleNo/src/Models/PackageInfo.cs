using System;

namespace TelleNo.Models
{
    /// <summary>
    /// The parcel a basket makes, as the fulfillment providers quote for it: its size, weight,
    /// value and the shipping zone it goes to.
    /// </summary>
    public class PackageInfo
    {
        public int PackageInfoID { get; set; }

        public decimal Weight { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }

        /// <summary>
        /// Value of the goods in the package
        /// </summary>
        public decimal Value { get; set; }

        /// <summary>
        /// Shipping zone of the destination, as text
        /// </summary>
        public string ToCountryCode { get; set; }
        public string ToZip { get; set; }

        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
    }
}
