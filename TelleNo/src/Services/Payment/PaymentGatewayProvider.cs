using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Collections.Specialized;
using TelleNo.Models;

namespace TelleNo.Services.Payment
{
	public abstract class PaymentGatewayProvider : ProviderBase
	{
        /// <summary>
        /// Gets the information about the gateway that'll be displayed in a UI.
        /// </summary>
        /// <returns></returns>
        public abstract IDictionary<string, object> GetGatewayDetails();
        public abstract Dictionary<string, object> ValidatePayment( NameValueCollection requestForm );
        public abstract Dictionary<string, object> RegisterPayment(Order order);
        /// <summary>
        /// Returns whether the transaction is confirmed; OrderGuid must be assigned on every return
        /// path, even when false.
        /// </summary>
        public abstract bool ConfirmTransaction(object TransactionID, out Guid OrderGuid);
        public abstract string EncryptContent(string content);
	}
}
