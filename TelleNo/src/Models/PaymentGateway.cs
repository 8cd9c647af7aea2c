/*
 * Holds the settings for one payment gateway: its endpoint Uri, merchant and business identifiers,
 * currency, and return and cancel URLs.
 */
using System;

namespace TelleNo.Models
{
    public class PaymentGateway
    {
        public Uri Url { get; set; }
        public string MerchantID { get; set; }
        public string Business { get; set; }
        public string Currency { get; set; }
        public string ReturnUrl { get; set; }
        public string CancelUrl { get; set; }
        /// <summary>
        /// Selects which gateway kind these settings belong to.
        /// </summary>
        public EcommerceEnums.PaymentGatewaySource Source { get; set; }
    }
}
