/*
 * Web API endpoints that connect orders to payment gateways, each looking up its gateway by name
 * through PaymentGatewayService.Provider. GetDetails gives the client absolute return, cancel and
 * notify URLs. ValidatePayPalPayment handles PayPal notifications: it ensures a transaction exists
 * for the order, validates the payment and sends a confirmation email. The SagePay endpoints
 * register an order and return the next URL, or hand notification forms to the provider and return
 * its response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using belvoVel.Services.Logging;
using belvoVel.Services.Messaging;
using TelleNo.BusinessLogic.Messaging;
using TelleNo.Models;
using TelleNo.Services.Orders;
using TelleNo.Services.Payment;
using TelleNo.Services.Transaction;
namespace TelleNo.Controllers.api
{
    public class PaymentGatewayWebServiceController : ApiController
    {
        [HttpGet]
        public IDictionary<string, object> GetDetails(string providerName)
        {
            var details = PaymentGatewayService.Provider(providerName).GetGatewayDetails();

            var baseUrl = Url.Request.RequestUri.AbsoluteUri.Replace(Url.Request.RequestUri.PathAndQuery, string.Empty);

            // The provider's URLs are relative paths; this prefixes each with the base URL.
            details["ReturnUrl"] = baseUrl + details["ReturnUrl"];
            details["CancelUrl"] = baseUrl + details["CancelUrl"];
            details["NotifyUrl"] = baseUrl + details["NotifyUrl"];

            return details;
        }

        [HttpPost]
        public void ValidatePayPalPayment()
        {
            var context = HttpContext.Current;
            var forms = context.Request.Form;

            //Requests carrying an eBay transaction id are only logged; no transaction is updated from them.
            if (forms["ebay_txn_id1"] != null && !string.IsNullOrEmpty(forms["ebay_txn_id1"]))
            {
                //eBay IPN verification, no order information to process
                LoggingService.Log("Paypal eBay IPN request received", DateTime.Now, "Request details: " + forms.ToString(), "PaymentGatewayWebService.ValidatePayPalPayment");
                return;
            }

            LoggingService.Log("Paypal IPN request received", DateTime.Now, "Request details: " + forms.ToString(), "PaymentGatewayWebService.ValidatePayPalPayment");

            try
            {
                // The "custom" form field carries the order's Guid; a missing or malformed value
                // throws and ends in the 500 response below.
                var orderId = Guid.Parse(forms["custom"]);
                var order = OrderService.GetOrder(orderId);

                // A matching gateway id means the transaction was already recorded; otherwise one
                // is built from the notification, with "mc_gross" parsed in invariant culture so
                // "12.50" reads as 12.50.
                var transaction = TransactionService.RetrieveTransactionByGatewayIdentifier(forms["txn_id"]);

                //Paypal IPN verification because the payment was complete and user didn't get redirected back to site.
                if (transaction == null)
                {
                    transaction = new Models.Transaction
                    {
                        Amount = decimal.Parse(forms["mc_gross"], CultureInfo.InvariantCulture),
                        AuthorizationCode = forms["txn_id"],
                        CreatedBy = "PayPalPaymentGatewayProvider",
                        CreatedOn = DateTime.Now,
                        GatewayIdentifier = forms["txn_id"],
                        ModifiedBy = "PayPalPaymentGatewayProvider",
                        ModifiedOn = DateTime.Now,
                        Notes = "IPN Verification request",
                        OrderID = order.OrderID,
                        TransactionDate = DateTime.Now,
                        TransactionType = (string)PaymentGatewayService.Provider("PayPalPaymentGatewayProvider").GetGatewayDetails()["transactionName"]
                    };
                    // CreateTransaction returns the new transaction's id.
                    transaction.TransactionID = TransactionService.CreateTransaction(transaction);
                }

                // The transaction above is created before this call, so it stays recorded even if
                // validation fails.
                var validation = PaymentGatewayService.Provider("payPalPaymentGatewayProvider").ValidatePayment(forms);

                if ((bool)validation["validated"])
                {
                    // The email is sent only when "validated" is true; otherwise the request ends
                    // without an error.
                    var messageDict = GenerateDictionary.OrderConfirmationEmail(orderId);
                    MessagingService.sendMessage(order.Email, "OrderConfirmation", messageDict);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log("IPN Verification error", DateTime.Now, e.ToString(), "PaymentGatewayWebService.ValidatePayPalPayment");
                // Every failure is logged first, then reported to the sender as a 500 response.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            }
        }

        [HttpPost]
        public string RegisterTransactionWithSagePay()
        {
            // This registers the current customer's order and returns the gateway's "NextURL" for
            // the client to follow.
            var order = OrderService.GetCurrentCustomerOrder();

            var details = PaymentGatewayService.Provider("SagePayPaymentGatewayProvider").RegisterPayment(order);
            return details["NextURL"].ToString();
        }

        [HttpPost]
        public string RegisterTransactionWithSagePayTest([FromBody]string guid)
        {
            // Same as above, but the order is chosen by a Guid sent in the body rather than by the
            // current customer.
            var order = OrderService.GetOrder(Guid.Parse(guid));
            var details = PaymentGatewayService.Provider("SagePayPaymentGatewayProvider").RegisterPayment(order);
            return details["NextURL"].ToString();
        }

        [HttpPost]
        public HttpResponseMessage HandleSagePayNotification()
        {
            var result = PaymentGatewayService.Provider("SagePayPaymentGatewayProvider").ValidatePayment(System.Web.HttpContext.Current.Request.Form);

            // The provider builds the HTTP response; it is returned unchanged.
            return (HttpResponseMessage)result["message"];
        }
    }
}
