/*
 * Abstract base for configured payment providers that charge or refund an order and report whether
 * they are active.
 */
using System.Configuration.Provider;
using TelleNo.Models;

namespace TelleNo.Services.Payment
{
	public abstract class PaymentProvider : ProviderBase
	{
		public abstract bool IsActive { get; set; }
	
		public abstract Models.Transaction Charge(Order order);

		public abstract string Refund(Order order);
	}
}
