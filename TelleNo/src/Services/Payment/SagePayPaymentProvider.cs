/*
 * Fits the payment provider base type without doing any gateway work of its own. Initialization
 * only fills in a missing description before passing the config to the base class. Charging
 * returns a blank transaction, and refunding always throws.
 */
using TelleNo.Config;
using TelleNo.Models;
using System;
using System.Collections.Specialized;

namespace TelleNo.Services.Payment
{
    class SagePayPaymentProvider : PaymentProvider
    {
        private string _encryptionPassword;
        private string _txType;

        /// <summary>
        /// Gets or sets whether payment provider is active
        /// </summary>
        public override bool IsActive { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            // A null config is rejected before any defaults are written into it.
            if (config == null) { throw new ArgumentNullException("config"); }
            if (string.IsNullOrEmpty(name)) { config.Remove("name"); config.Add("name", "SagePayPaymentProvider"); }
            if (string.IsNullOrEmpty(config["description"])) { config.Remove("description"); config.Add("description", "Authorize.Net Payment Provider"); }
            base.Initialize(name, config);
        }

        /// <summary>
        /// Retrieves provider name.
        /// </summary>
        public override string Name
        {
            get { return null; }
        }

        /// <summary>
        /// Returns an empty transaction
        /// </summary>
        /// <param name="order"></param>
        public override Models.Transaction Charge(Models.Order order)
        {
            // No charge is made; the returned transaction has only default field values.
            return new Models.Transaction();
        }

        /// <summary>
        /// Refund charge
        /// </summary>
        /// <returns></returns>
        public override string Refund(Models.Order order)
        {
            // Every call throws, so refunds cannot be routed through this provider.
            throw new Exception("This method not enabled for Authorize.NET");
        }
    }
}
