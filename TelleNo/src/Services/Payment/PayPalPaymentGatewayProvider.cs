/*
 * Confirms PayPal payments in two ways and marks the matching order charged. ValidatePayment
 * handles an Instant Payment Notification: it posts the received form back to PayPal and, on a
 * VERIFIED reply, checks the status and the amount. ConfirmTransaction handles a Payment Data
 * Transfer: it posts the transaction id and the PDT token, then parses the key/value reply. Both
 * find the order through the GUID in the custom field, and both use the transaction's Notes text
 * as shared state, so a record already verified by IPN is not overwritten by a later PDT. Gateway
 * URLs and credentials come from the payPalPaymentGatewayProvider config entry, and useSandbox
 * picks sandbox or live.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Web.Mvc;
using System.Collections.Specialized;
using TelleNo.Services.Orders;
using belvoVel.Services.Logging;
using TelleNo.Models;
using static TelleNo.Models.EcommerceEnums;
using TelleNo.Config;
using TelleNo.Services.Transaction;

namespace TelleNo.Services.Payment
{
    class PayPalPaymentGatewayProvider : PaymentGatewayProvider
    {
        #region Methods

        /// <summary>
        /// Read once, when the type is first used, and kept for the life of the process; only
        /// GetTransactionType uses these cached settings, while the other methods reread the config
        /// on each call.
        /// </summary>
        private static ServicesSection _sec = ProviderUtils.GetServiceSection();
        private static ProviderSettings _ps = _sec.PaymentGatewayProviders["payPalPaymentGatewayProvider"];

        /// <summary>
        /// Builds the values a checkout form needs to post to PayPal, taken from config on every
        /// call.
        /// </summary>
        public override IDictionary<string, object> GetGatewayDetails()
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            
            ServicesSection sec = ProviderUtils.GetServiceSection();
            ProviderSettings ps = sec.PaymentGatewayProviders["payPalPaymentGatewayProvider"];

            // Any casing of "true" for useSandbox selects payPalSandboxUrl; any other value, or a
            // missing key, selects payPalUrl. Constructing the Uri throws if the chosen setting is
            // not a valid absolute URL.
            dict.Add("Url", string.Equals(ps.Parameters["useSandbox"], "true", StringComparison.OrdinalIgnoreCase ) ? new Uri(ps.Parameters["payPalSandboxUrl"]) : new Uri(ps.Parameters["payPalUrl"]));
            dict.Add("Business", ps.Parameters["businessEmail"]);
            dict.Add("MerchantID", "");
            dict.Add("Source", PaymentGatewaySource.PayPal);
            dict.Add("Currency", ps.Parameters["currencyCode"]);
            dict.Add("ReturnUrl", ps.Parameters["returnUrl"]);
            dict.Add("CancelUrl", ps.Parameters["cancelUrl"]);
            dict.Add("NotifyUrl", ps.Parameters["notifyUrl"]);
            dict.Add("transactionName", ps.Parameters["transactionName"]);

            return dict;
        }

        /// <summary>
        /// Supplies the TransactionType stored on transactions created from a PDT reply.
        /// </summary>
        private string GetTransactionType() {
            return _ps.Parameters["transactionName"];
        }

        /// <summary>
        /// Used by the PDT path. It returns false, after logging, unless payment_status is exactly
        /// Completed (case-sensitive) and mc_gross parses with invariant culture to the order
        /// total. Decimal equality ignores trailing zeros, so 25.50 matches a total of 25.5, while
        /// 25.49, a missing value or a non-numeric value fails.
        /// </summary>
        private static bool IsCompletedPayment(IDictionary<string, string> fields, Models.Order order) {
            string paymentStatus;
            if (!fields.TryGetValue("payment_status", out paymentStatus) || !string.Equals(paymentStatus, "Completed")) {
                LoggingService.Log("PayPal PDT verified but payment not completed", DateTime.Now, "A PayPal Payment Data Transfer payment status returned: " + paymentStatus + " for order no. " + order.OrderNumber, "PayPalPaymentGatewayProvider.ConfirmTransaction");
                return false;
            }

            string grossValue;
            decimal gross;
            if (!fields.TryGetValue("mc_gross", out grossValue) || !decimal.TryParse(grossValue, NumberStyles.Number, CultureInfo.InvariantCulture, out gross) || gross != order.OrderTotal) {
                LoggingService.Log("There was a difference between the order total and the value verified by PayPal", DateTime.Now, "A PayPal Payment Data Transfer order total did not match for order no. " + order.OrderNumber, "PayPalPaymentGatewayProvider.ConfirmTransaction");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="requestForm"></param>
        /// <returns></returns>
        public override Dictionary<string, object> ValidatePayment( NameValueCollection requestForm ) {
            // The order GUID travels in PayPal's custom field; this parse sits outside both try
            // blocks, so a missing or malformed value throws to the caller instead of returning
            // validated false.
            Guid orderGuid = Guid.Parse( requestForm["custom"] );
            Models.Order order = OrderService.GetOrder( orderGuid );

            // the next thing we have to do is verify that PayPal Instant Payment Notification actually returned "VERIFIED"
            ServicesSection sec = ProviderUtils.GetServiceSection();
            ProviderSettings ps = sec.PaymentGatewayProviders["payPalPaymentGatewayProvider"];

            string strResponse;
            string payPalUrl;

            try {
                // The live or sandbox URL is chosen the same way as in GetGatewayDetails.
                payPalUrl = string.Equals(ps.Parameters["useSandbox"], "true", System.StringComparison.OrdinalIgnoreCase ) ? ps.Parameters["payPalSandboxUrl"] : ps.Parameters["payPalUrl"];

                // Build the values to send back to PayPal.
                System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
                // The validation handshake echoes the received notification back with
                // cmd=_notify-validate; setting cmd before copying puts it first in the posted
                // body.
                values["cmd"] = "_notify-validate";
                for (int i = 0; i < requestForm.Count; i++) {
                    // Copies every received field by position; a key with several values is posted
                    // as their comma-joined string.
                    values[requestForm.Keys[i]] = requestForm[i];
                }

                // Initialize a WebClient with the PayPal IPN URL
                System.Net.WebClient req = new System.Net.WebClient();
                // Upload the Notification with the prepended "cmd" element to PayPal using POST
                byte[] resData = req.UploadValues(payPalUrl, "POST", values);
                // Convert the returned response data to a string
                strResponse = System.Text.Encoding.UTF8.GetString(resData);
            } catch (Exception ex) {
                // A network or HTTP failure ends validation as not validated, without touching the
                // order or the transaction.
                LoggingService.Log("IPN verification error at 'Send a message to PayPal requesting a validation response'", System.DateTime.Now, "OrderNumber: " + order.OrderNumber + "Stack: " + ex.ToString(), "PayPalPaymentGatewayProvider.ValidatePayment");
                return new Dictionary<string, object> { { "validated", false } };
            }

            // The exceptions thrown below for a status or amount mismatch are caught by the catch
            // at the end, which logs them and returns validated false.
            try {
                // we received the PayPal response, now see if its verified
                if (!string.IsNullOrEmpty(strResponse) && string.Equals(strResponse, "VERIFIED", System.StringComparison.InvariantCultureIgnoreCase)) {
                    // check that the payment is completed and that the total matches
                    if (!string.Equals(requestForm["payment_status"], "Completed")) {
                        LoggingService.Log("PayPal IPN verified but payment not completed", DateTime.Now, "A PayPal Instant Payment Notification payment status returned: " + requestForm["payment_status"] + "for order no. " + order.OrderNumber, "PayPalPaymentGatewayProvider.ValidatePayment");
                        throw new Exception("PayPal IPN verified but payment not completed.");
                    }
                    // Unlike the PDT path, decimal.Parse throws on a missing or malformed
                    // mc_gross, and the outer catch turns that into validated false.
                    if (!(decimal.Parse(requestForm["mc_gross"], CultureInfo.InvariantCulture) == order.OrderTotal)) {
                        LoggingService.Log("There was a difference between the order total and the value verified by PayPal", DateTime.Now, "A PayPal Instant Payment Notification order total did not match for order no. " + order.OrderNumber, "PayPalPaymentGatewayProvider.ValidatePayment");
                        throw new Exception("There was a difference between the order total and the value verified by PayPal.");
                    }

                    // Reached only for a VERIFIED, completed, amount-matching notification. The
                    // order is saved as charged here, before the transaction record below is
                    // looked up, so a later failure there still leaves the order updated.
                    order.OrderStatusID = order.OrderStatus.OrderStatusID;
                    order.OrderStatus = OrderService.GetOrderStatus( 3 ); // Charged
                    order.OrderDate = DateTime.Now;
                    order.ModifiedOn = DateTime.Now;
                    order.ModifiedBy = "PayPalPaymentGatewayProvider";
                    OrderNote orderNote = new OrderNote {
                        Note = "Order complete, customer completed Paypal checkout",
                        OrderID = order.OrderID,
                        OrderStatus = order.OrderStatus.Name
                    };
                    
                    // The note is added to the order's collection first so that UpdateOrder saves
                    // it together with the status change.
                    order.Notes.Add( orderNote );
                    OrderService.UpdateOrder( order );
                }

                // Finds the transaction that PayPal's txn_id refers to; if none exists, reading
                // Notes throws and the catch returns validated false.
                Models.Transaction dbTransaction = TransactionService.RetrieveTransactionByGatewayIdentifier(
                     requestForm["txn_id"]);

                // The Notes text is the verification state shared with ConfirmTransaction. Once a
                // transaction is marked IPN VERIFIED, a repeat notification skips this block and
                // returns validated true without rewriting it.
                if (dbTransaction.Notes != ("IPN Verification VERIFIED")) {
                    // A VERIFIED reply records success; any other reply, such as INVALID or an
                    // empty body, records failure.
                    if (!string.IsNullOrEmpty(strResponse) && string.Equals(strResponse, "VERIFIED", System.StringComparison.InvariantCultureIgnoreCase)) {
                        LoggingService.Log("IPN received", DateTime.Now, "A PayPal Instant Payment Notification was received VERIFYING payment for order no. " + order.OrderNumber + ". The gateway identifier for this IPN is: " +
                            dbTransaction.GatewayIdentifier, "PayPalPaymentGatewayProvider.ValidatePayment");

                        //Update the transaction for the Notes that capture the IPN message validated
                        dbTransaction.ModifiedBy = "PayPalPaymentGatewayProvider";
                        dbTransaction.ModifiedOn = System.DateTime.Now;
                        dbTransaction.Notes = "IPN Verification VERIFIED";
                        TransactionService.UpdateTransaction( dbTransaction );

                        return new Dictionary<string, object> { { "validated", true } };
                    } else {
                        LoggingService.Log("IPN received", DateTime.Now, "A PayPal Instant Payment Notification failed to verify payment for order no. " + order.OrderNumber + ( string.IsNullOrEmpty( strResponse ) ? string.Empty : ". PayPal IPN Response: " + strResponse ), "PayPalPaymentGatewayProvider.ValidatePayment");

                        dbTransaction.ModifiedBy = "PayPalPaymentGatewayProvider";
                        dbTransaction.ModifiedOn = System.DateTime.Now;
                        dbTransaction.Notes = "IPN Verification INVALID";
                        TransactionService.UpdateTransaction( dbTransaction );

                        return new Dictionary<string, object> { { "validated", false } };
                    }
                }

            return new Dictionary<string, object> { { "validated", true } };
            } catch (Exception ex) {
                // Catches the deliberate mismatch exceptions and any lookup or persistence error;
                // falling through returns validated false.
                LoggingService.Log("Error occured during execution of ValidatePayment method", DateTime.Now, "OrderNumber: " + order.OrderNumber + "Stack: " + ex.ToString(), "PayPalPaymentGatewayProvider.ValidatePayment");
            }

            return new Dictionary<string, object> { { "validated", false } };
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="TransactionID"></param>
        /// <param name="OrderGuid"></param>
        /// <returns></returns>
        public override bool ConfirmTransaction( object TransactionID, out Guid OrderGuid)
        {
                // Returns true with the order GUID only when PayPal answers SUCCESS, the reply
                // carries a custom value that parses as a GUID, and IsCompletedPayment accepts the
                // status and amount. A failed request returns false early; every other failed
                // check reaches the failure log at the end and returns false with Guid.Empty.
                ServicesSection sec = ProviderUtils.GetServiceSection();
                ProviderSettings ps = sec.PaymentGatewayProviders["payPalPaymentGatewayProvider"];

                String payPalUrl = string.Equals(ps.Parameters["useSandbox"], "true", System.StringComparison.OrdinalIgnoreCase ) ? ps.Parameters["payPalSandboxUrl"] : ps.Parameters["payPalUrl"];
                StringBuilder uriString = new StringBuilder();
                uriString.Append("cmd=");
                uriString.Append("_notify-synch");
                uriString.Append("&tx=");
                uriString.Append(TransactionID.ToString());
                uriString.Append("&at=");
                uriString.Append(ps.Parameters["PDTID"]);

                string strResponse = null;

                try {
                    // Build the values to send to PayPal.
                    System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
                    // The _notify-synch request pairs the transaction id from PayPal's return
                    // redirect with the merchant's PDT token.
                    values["cmd"] = "_notify-synch";
                    values["tx"] = TransactionID.ToString();
                    values["at"] = ps.Parameters["PDTID"];

                    // Initialize a WebClient with the PayPal URL
                    System.Net.WebClient req = new System.Net.WebClient();
                    // Upload the request to PayPal using POST
                    byte[] resData = req.UploadValues(payPalUrl, "POST", values);
                    // Convert the returned response data to a string
                    strResponse = System.Text.Encoding.UTF8.GetString(resData);
                } catch (Exception) {
                    //the request to PayPal failed, so we cannot verify the transaction
                    OrderGuid = Guid.Empty;
                    // A failed request returns here, without writing the failure log at the end.
                    return false;
                }

                if (strResponse != null) {
                    System.IO.StringReader stringReader = new System.IO.StringReader(strResponse);
                    // The first line of the reply is the status; only SUCCESS proceeds, and
                    // anything else falls through to failure.
                    string line = stringReader.ReadLine();

                    //if we get a 'SUCCESS' response, then proccess fully
                    if (line == ("SUCCESS")) {
                        string strLine;
                        Dictionary<string, string> fields = new Dictionary<string, string>();

                        //read the entire stream..
                        while (((strLine = stringReader.ReadLine()) != null)) {
                            // Each remaining line is key=value. Only lines that split into exactly
                            // two parts are kept, so a line whose value contains another equals
                            // sign, or a line with none, is dropped. Values are kept as received,
                            // without URL decoding, and a repeated key keeps its last value; for
                            // example, mc_gross=25.50 stores mc_gross as 25.50.
                            string[] arrayLine = strLine.Split(Convert.ToChar("="));

                            if (arrayLine.Length == 2) {
                                fields[arrayLine[0]] = arrayLine[1];
                            }
                        }

                        string customValue;

                        if (fields.TryGetValue("custom", out customValue)) {
                                Guid orderGuid;

                                if ( Guid.TryParse( customValue, out orderGuid ) ) {
                                    Models.Order order =OrderService.GetOrder( orderGuid );

                                    if (IsCompletedPayment(fields, order)) {

                                    //Only use the PaypPal PDT response if the transaction does not exist.
                                    Models.Transaction dbTransaction = TransactionService.RetrieveTransactionByGatewayIdentifier(
                                        TransactionID.ToString());
                                   
                                    // With no record for this id, one is created from the PDT
                                    // reply, using the order total as the amount and the PayPal
                                    // transaction id as both authorization code and gateway
                                    // identifier.
                                    if (dbTransaction == null)
                                    {
                                        dbTransaction = new Models.Transaction {
                                            Amount = order.OrderTotal,
                                            AuthorizationCode = TransactionID.ToString() ,
                                            CreatedBy = "PayPalPaymentGatewayProvider",
                                            CreatedOn = System.DateTime.Now,
                                            GatewayIdentifier = TransactionID.ToString(),
                                            ModifiedBy = "PayPalPaymentGatewayProvider",
                                            ModifiedOn = System.DateTime.Now,
                                            Notes = "PDT Verification SUCCESS",
                                            OrderID = order.OrderID,
                                            TransactionDate = System.DateTime.Now,
                                            TransactionType = GetTransactionType()
                                        };

                                        // CreateTransaction returns the stored record's id, which
                                        // is written back onto the object.
                                        dbTransaction.TransactionID = TransactionService.CreateTransaction(dbTransaction);
                                    }
                                    else
                                    {
                                        // An existing record already marked by a verified IPN is
                                        // left untouched; any other record is refreshed to the
                                        // current order total and marked as PDT-verified.
                                        if (dbTransaction.Notes != ("IPN Verification VERIFIED"))
                                        {
                                            dbTransaction.Amount = order.OrderTotal;
                                            dbTransaction.ModifiedBy = "PayPalPaymentGatewayProvider";
                                            dbTransaction.ModifiedOn = System.DateTime.Now;
                                            dbTransaction.Notes = "PDT Verification SUCCESS";
                                            TransactionService.UpdateTransaction(dbTransaction);
                                        }
                                    }

                                    // The order is marked charged in both branches, as in
                                    // ValidatePayment, so whichever of PDT or IPN arrives first
                                    // updates it and the other repeats the update with another
                                    // note.
                                    order.OrderStatusID = order.OrderStatus.OrderStatusID;
                                    order.OrderStatus = OrderService.GetOrderStatus( 3 ); // Charged
                                    order.OrderDate = DateTime.Now;
                                    order.ModifiedOn = DateTime.Now;
                                    order.ModifiedBy = "PayPalPaymentGatewayProvider";
                                    OrderNote orderNote = new OrderNote {
                                        Note = "Order complete, customer completed Paypal checkout",
                                        OrderID = order.OrderID,
                                        OrderStatus = order.OrderStatus.Name
                                    };

                                    order.Notes.Add( orderNote );
                                    OrderService.UpdateOrder( order );

                                    LoggingService.Log("PDT received", System.DateTime.Now, "A PayPal Payment Data Transfer was received VERIFYING transaction for order no. " + order.OrderID, "PayPalPaymentGatewayProvider.ConfirmTransaction");

                                    // The out GUID lets the caller locate the confirmed order.
                                    OrderGuid = orderGuid;
                                    return true;
                                }
                            }
                        }
                    }
                }
            // Reached for a non-SUCCESS reply, a missing or unparsable custom value, or a rejected
            // status or amount.
            LoggingService.Log("PDT received", System.DateTime.Now, "A PayPal Payment Data Transfer failed to verify payment for Transaction:" + TransactionID.ToString(), "PayPalPaymentGatewayProvider.ConfirmTransaction");
            OrderGuid = Guid.Empty;
            return false;
        }

        /// <summary>
        /// This provider does not implement content encryption; any call throws
        /// NotSupportedException.
        /// </summary>
        public override string EncryptContent(string content) {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Payment registration is likewise not implemented here and always throws.
        /// </summary>
        public override Dictionary<string, object> RegisterPayment(Models.Order order)
        {
            throw new NotSupportedException();
        }
    }
}
