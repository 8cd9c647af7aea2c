/*
 * Defines an Entity Framework entity for the elvavelOrderShipment table, holding a shipment's
 * tracking number, package count, packaging notes and audit stamps. It declares no order ID
 * property, so its only tie to an order in this code is the Order.Shipments collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using belvoVel;

namespace TelleNo.Models
{
    /// <summary>
    /// Shipment record mapped to elvavelOrderShipment, holding tracking number, package count and
    /// packaging notes.
    /// </summary>
    [Serializable]
    [Table("elvavelOrderShipment")]
    public class OrderShipment
    {
        public belvoVel.Models.DataTypeAttributes Attributes = new belvoVel.Models.DataTypeAttributes();
        public int OrderShipmentID { get; set; }
        public string ShippingTrackingNumber { get; set; }
        public int NumberOfPackages { get; set; }
        public string PackagingNotes { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
    }
}
