using System;
using TelleNo.Config;
using System.Configuration;
using System.Text.RegularExpressions;
using TelleNo.Models;
using System.Web;
using System.Web.Configuration;

namespace TelleNo.Services.Payment
{
	public class PaymentService
	{
		#region Enumerations

		/// <summary> This flags enumeration provides the credit card type that was
		/// submitted on the payment page. </summary>
		[Serializable]
		[Flags]
		public enum CreditCardType { MasterCard = 0, VISA = 1, Amex = 2, Discover = 3 }

		#endregion

		#region Fields (static)

		static PaymentProviderCollection _providers = null;
		static object _lock = new object();

		#endregion

		#region Methods (static)

		/// <summary>
		/// Returns the PaymentProvider with the given name from the config file
		/// </summary>
		/// <returns></returns>
		internal static PaymentProvider Provider(string providerName)
		{
			LoadProviders();
			return _providers[providerName];
		}

		/// <summary>
		/// Loads all the providers from the config file
		/// </summary>
		private static void LoadProviders()
		{
			//avoid having to lock the thread every request
			if (_providers == null) {
				//check our license status first
				if (Licensing.Validate()) {
					//lock for thread-safety
					lock (_lock) {
						if (_providers == null) {
							System.Configuration.ExeConfigurationFileMap fileMap = new System.Configuration.ExeConfigurationFileMap();
							fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
							System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, System.Configuration.ConfigurationUserLevel.None);

							System.Configuration.ConfigurationSectionGroup sectionGroup = configuration.GetSectionGroup("elvavelCommerce");

							ServicesSection sec = (ServicesSection)sectionGroup.Sections["services"];
							PaymentProviderCollection providers = new PaymentProviderCollection();

							ProvidersHelper.InstantiateProviders(sec.PaymentProviders,
								providers, typeof(PaymentProvider));

							_providers = providers;
						}
					}
				} else {
                    throw new InvalidOperationException(Messages.LicenseActivationError);
				}
			}
		}

		/// <summary>
		/// Creates a new transaction for the given order.
		/// </summary>
		/// <param name="order">The order to process.</param>
		/// <returns>A new Transaction instance.</returns>
		public static Models.Transaction RunCharge( Order order )
		{
			return new Models.Transaction();
		}

		/// <summary>
        /// This function uses a regular expression to validate that a credit card
        /// number properly matches the format of a given credit card type.
        /// </summary>
        /// <param name="cardNumber">The credit card number.</param>
        /// <param name="CardType">The type of credit card</param>
        /// <returns></returns>
        public static bool IsValidCardType(string cardNumber, PaymentService.CreditCardType CardType)
        {
            bool result = false;

            if (Regex.IsMatch(cardNumber, "^(34|37)") && CardType == CreditCardType.Amex)
            {
                result = (15 == cardNumber.Length);
            }
            else if (Regex.IsMatch(cardNumber, "^(51|52|53|54|55)") && CardType == CreditCardType.MasterCard)
            {
                result = (16 == cardNumber.Length);
            }
            else if (Regex.IsMatch(cardNumber, "^(4)") && CardType == CreditCardType.VISA)
            {
                result = (13 == cardNumber.Length || 16 == cardNumber.Length);
            }
            else if (Regex.IsMatch(cardNumber, "^(6011)") && CardType == CreditCardType.Discover)
            {
                result = (16 == cardNumber.Length);
            }

            return result;
        }

        /// <summary>
        /// Checks that the given order has transactions that can be refunded.
        /// </summary>
        /// <param name="order">The Order to refund.</param>
        /// <returns>An empty string. Throws an exception when the order has no transactions.</returns>
        public static string Refund(TelleNo.Models.Order order)
        {
            if (order.Transactions.Count == 0)
                throw new Exception("This order has no existing transactions; please be sure the transactions are loaded" +
                    " for this order. Cannot refund");

            return string.Empty;
        }

		#endregion
	}

    public class PaymentXSLTService {
    }

}
