/*
 * Runs a hosted SagePay card checkout in two steps. RegisterPayment builds a payment request from
 * the order, with billing, delivery and an XML basket, and posts it to the live or sandbox URL
 * chosen by config. When the gateway answers Ok, it stores a transaction keyed by the gateway's
 * transaction id, with the vendor code and security key packed into the transaction's notes.
 * ValidatePayment later handles the gateway's notification: it finds that transaction, rebuilds
 * and hashes the signed fields with the stored key, and on a match updates the transaction and
 * order, emails the customer and replies with a redirect. Every reply to the gateway is a
 * plain-text HTTP 200 body whose Status line carries the outcome, and all settings come from one
 * provider entry read once into static fields.
 */
using TelleNo.Config;
using TelleNo.Models;
using TelleNo.Services.Transaction;
using SagePay.IntegrationKit;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace TelleNo.Services.Payment
{
    class SagePayPaymentGatewayProvider : PaymentGatewayProvider
    {
        /// <summary>
        /// Only RegisterPayment sets and reads this, right after the gateway call, so no other
        /// method depends on it.
        /// </summary>
        private SagePay.IntegrationKit.Messages.IServerPaymentResult ServerPaymentResult { get; set; }
        
        /// <summary>
        /// Both settings fields are static, so the services section and this provider's entry are
        /// read once per application domain. Changes to that configuration take effect only after a
        /// restart.
        /// </summary>
        private static ServicesSection _sec = ProviderUtils.GetServiceSection();
        private static ProviderSettings _ps = _sec.PaymentGatewayProviders["sagePayPaymentGatewayProvider"];
        /// <summary>
        /// Instance through which RegisterPayment sends the registration request to the gateway.
        /// </summary>
        private SagePayIntegration _integration = new SagePayIntegration();

        /// <summary>
        /// Builds a leaf element holding one text value. The value goes into a text node, which is
        /// escaped when serialized, so product names containing '&amp;' or '&lt;' still give
        /// well-formed XML.
        /// </summary>
        private XmlElement CreateBasketXmlItem(XmlDocument doc, string elementName, string elementValue)
        {
            XmlElement xmlItem = doc.CreateElement(elementName);
            XmlText xmlText = doc.CreateTextNode(elementValue);
            xmlItem.AppendChild(xmlText);
            return xmlItem;
        }

        private string GetDescription(Order order)
        {
            return "Purchase " + order.ItemsCount + " Item(s) from shop.example";
        }

        /// <summary>
        /// Builds the absolute URL the gateway posts its notification to, which ValidatePayment
        /// then handles. Without baseurloverride it reuses the current request's scheme, host and
        /// port. With the override, the current scheme is kept but the override replaces the host
        /// part. In both cases notificationUrl is appended as is, so it has to begin with '/'. It
        /// reads HttpContext.Current, so it only works inside a web request.
        /// </summary>
        private string GetNotificationUrl()
        {
            return (string.IsNullOrEmpty(_ps.Parameters["baseurloverride"])) ? HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + _ps.Parameters["notificationUrl"] : HttpContext.Current.Request.Url.Scheme + "://" + _ps.Parameters["baseurloverride"] + _ps.Parameters["notificationUrl"];
        }

        /// <summary>
        /// The configured transactionName is stored on each saved transaction; the request itself
        /// is sent with the library's Payment type.
        /// </summary>
        private string GetTransactionType()
        {
            return _ps.Parameters["transactionName"];
        }

        /// <summary>
        /// Only a useSandbox value equal to "true" in any letter case selects the sandbox URL. A
        /// missing or different value falls back to the live URL.
        /// </summary>
        private string GetUrl()
        {
            return (string.Equals(_ps.Parameters["useSandbox"], "true", StringComparison.OrdinalIgnoreCase)) ? _ps.Parameters["sagePaySandboxUrl"] : _ps.Parameters["sagePayUrl"];
        }

        /// <summary>
        /// Builds the basket: a basket root with one item per order line, then delivery amounts,
        /// then a discounts element that is always present, possibly empty. Each derived amount is
        /// computed from the already formatted two-decimal text, so every gross figure equals the
        /// sum of the rounded net and tax written beside it.
        /// </summary>
        private string CreateBasketXml(Order order)
        {
            //  Create Basket XML Document
            var basketXmlDoc = new XmlDocument();
            var basketXmlItemNode = basketXmlDoc.CreateElement("basket");
            basketXmlDoc.AppendChild(basketXmlItemNode);

            //  Create XML elements for each order line
            XmlElement basketXmlItemElement;
            // Items follow the order's line order. An order with no lines still produces a basket
            // holding only delivery and discounts.
            foreach (OrderLine line in order.OrderLines)
            {
                basketXmlItemElement = basketXmlDoc.CreateElement("item");
                basketXmlItemNode.AppendChild(basketXmlItemElement);

                // Description is cut to 100 characters and SKU to 12; shorter values pass through
                // unchanged.
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "description", (line.ProductName.Length > 100) ? line.ProductName.Substring(0, 100) : line.ProductName));
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "productSku", (line.Sku.Length > 12) ? line.Sku.Substring(0, 12) : line.Sku));
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "productCode", line.ProductID.ToString()));

                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "quantity", line.Quantity.ToString()));
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "unitNetAmount", line.PricePaid.ToString("0.00")));
                // Unit tax is PricePaid times the order's TaxRate, rounded to two places by the
                // format string. For example, 9.99 at 0.2 gives 1.998, which is written as 2.00.
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "unitTaxAmount", (line.PricePaid * line.Order.TaxRate).ToString("0.00")));

                // Gross is read back from the nodes already written, not from the raw decimals, so
                // 9.99 + 2.00 gives 11.99 rather than 11.988. Formatting and parsing both use the
                // current culture, so the round trip stays consistent.
                decimal unitGross = Convert.ToDecimal(basketXmlItemElement.SelectSingleNode("./unitNetAmount").InnerText) + Convert.ToDecimal(basketXmlItemElement.SelectSingleNode("./unitTaxAmount").InnerText);
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "unitGrossAmount", unitGross.ToString("0.00")));

                // Line total is the rounded unit gross times the quantity. For example, 11.99 × 3
                // gives 35.97.
                decimal totalUnitGross = Convert.ToDecimal(basketXmlItemElement.SelectSingleNode("./unitGrossAmount").InnerText) * Convert.ToInt32(basketXmlItemElement.SelectSingleNode("./quantity").InnerText);
                basketXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "totalGrossAmount", totalUnitGross.ToString("0.00")));

            }

            //  Add delivery line item
            basketXmlItemNode.AppendChild(CreateBasketXmlItem(basketXmlDoc, "deliveryNetAmount", order.ShippingAmount.ToString("0.00")));
            // Delivery tax is fixed at zero, so delivery gross always equals the formatted
            // shipping amount.
            basketXmlItemNode.AppendChild(CreateBasketXmlItem(basketXmlDoc, "deliveryTaxAmount", "0.00"));
            // The absolute path resolves because basket is the document's root element.
            decimal delivGross = Convert.ToDecimal(basketXmlItemNode.SelectSingleNode("/basket/deliveryNetAmount").InnerText) + Convert.ToDecimal(basketXmlItemNode.SelectSingleNode("/basket/deliveryTaxAmount").InnerText);
            basketXmlItemNode.AppendChild(CreateBasketXmlItem(basketXmlDoc, "deliveryGrossAmount", delivGross.ToString("0.00")));

            //  Add discount items
            XmlElement discountXmlElement = basketXmlDoc.CreateElement("discounts");
            basketXmlItemNode.AppendChild(discountXmlElement);
            XmlElement discountXmlItemElement;

            // Itemised discounts take priority. The single order-level DiscountAmount is used only
            // when the list is empty, so the two are never sent together.
            if (order.Discounts.Count > 0)
            {
                foreach (Discount discount in order.Discounts)
                {
                    discountXmlItemElement = basketXmlDoc.CreateElement("discount");
                    discountXmlElement.AppendChild(discountXmlItemElement);

                    discountXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "fixed", discount.DiscountAmount.ToString("0.00")));
                    discountXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "description", discount.DiscountType));
                }
            }
            else
            {
                // Any non-zero amount, negative included, becomes one discount described simply as
                // "Discount".
                if (order.DiscountAmount != 0.00M)
                {
                    discountXmlItemElement = basketXmlDoc.CreateElement("discount");
                    discountXmlElement.AppendChild(discountXmlItemElement);

                    discountXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "fixed", order.DiscountAmount.ToString("0.00")));
                    discountXmlItemElement.AppendChild(CreateBasketXmlItem(basketXmlDoc, "description", "Discount"));
                }
            }

            // No XML declaration was added, so the result is just the basket element and its
            // content.
            return basketXmlDoc.InnerXml;
        }

        /// <summary>
        /// Records the registration so that ValidatePayment can find it later. The gateway id is
        /// stored with its braces removed, matching how ValidatePayment strips the notification's
        /// VPSTxId before the lookup. Notes holds the vendor code and security key as
        /// text|vendortxcode=X&amp;securitykey=Y. ValidatePayment splits that on '|', '&amp;' and
        /// '=' to recover the key, so changing this layout breaks every signature check.
        /// </summary>
        private void SaveTransactionData(SagePay.IntegrationKit.Messages.IServerPaymentResult paymentTransaction, Order order, string transactionCode)
        {
            //  Save the transaction code to database against order number and guid
            //  This will be used to link response to request
            TransactionService.CreateTransaction(new Models.Transaction
            {
                GatewayIdentifier = paymentTransaction.VpsTxId.Replace("{", string.Empty).Replace("}", string.Empty),
                TransactionDate = DateTime.Now,
                OrderID = order.OrderID,
                Amount = order.OrderTotal,
                Notes = "Transaction Registered with SagePay|vendortxcode=" + transactionCode + "&securitykey=" + paymentTransaction.SecurityKey,
                CreatedBy = "SagePayPaymentGatewayProvider",
                ModifiedBy = "SagePayPaymentGatewayProvider",
                CreatedOn = DateTime.Now,
                ModifiedOn = DateTime.Now,
                TransactionType = GetTransactionType()
            });
        }

        /// <summary>
        /// Registers the payment with SagePay
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public override Dictionary<string, object> RegisterPayment(Models.Order order)
        {
            //  Obtain a transaction request from SagePay & send response to the payment service
            SagePayIntegration integration = new SagePayIntegration();
            SagePay.IntegrationKit.Messages.IServerPayment serverPayment = integration.ServerPaymentRequest();

            serverPayment.VpsProtocol = ProtocolVersion.v300;
            serverPayment.TransactionType = SagePay.IntegrationKit.TransactionType.Payment;
            serverPayment.NotificationUrl = GetNotificationUrl();
            // A new GUID on each call keeps every registration's vendor code unique, including
            // repeated attempts for the same order.
            serverPayment.VendorTxCode = Guid.NewGuid().ToString();

            serverPayment.Vendor = _ps.Parameters["vendor"];
            serverPayment.Amount = order.OrderTotal;
            serverPayment.Currency = order.Currency.IsoCode;
            serverPayment.Description = GetDescription(order);

            //  Billing details
            serverPayment.BillingSurname = order.BillingAddress.LastName;
            serverPayment.BillingFirstnames = order.BillingAddress.FirstName;
            serverPayment.BillingAddress1 = order.BillingAddress.Address1;
            serverPayment.BillingCity = order.BillingAddress.City;
            serverPayment.BillingPostCode = order.BillingAddress.ZipCode;
            serverPayment.BillingCountry = order.BillingAddress.Country;
            //  Set state to first two letters if state is longer than two (none without a county/state)
            serverPayment.BillingState = (order.BillingAddress.CountyState?.Length > 2) ?
               order.BillingAddress.CountyState.Substring(0, 2).ToUpper() :
               order.BillingAddress.CountyState?.ToUpper();

            //  Shipping details
            serverPayment.DeliverySurname = order.ShippingAddress.LastName;
            serverPayment.DeliveryFirstnames = order.ShippingAddress.FirstName;
            serverPayment.DeliveryAddress1 = order.ShippingAddress.Address1;
            serverPayment.DeliveryCity = order.ShippingAddress.City;
            serverPayment.DeliveryPostCode = order.ShippingAddress.ZipCode;
            serverPayment.DeliveryCountry = order.ShippingAddress.Country;
            // Same two-letter cut as the billing state: "Texas" becomes "TE" and "ny" becomes
            // "NY". A null state stays null because of the null-conditional operators.
            serverPayment.DeliveryState = (order.ShippingAddress.CountyState?.Length > 2) ?
                order.ShippingAddress.CountyState.Substring(0, 2).ToUpper() :
                order.ShippingAddress.CountyState?.ToUpper();

            //  Create Basket XML Document
            serverPayment.BasketXml = CreateBasketXml(order);
            // Sends the registration to the URL from GetUrl. Only an Ok status in the reply leads
            // to a stored transaction.
            ServerPaymentResult = _integration.GetServerPaymentRequest(serverPayment, GetUrl());

            //  Create a dictionary to be passed to the Payment Controller
            //  Controller can then redirect to the payment url
            var dictionary = new Dictionary<string, object>();
            // The transaction is saved before the dictionary is filled, so the record exists by
            // the time the customer follows NextURL and the notification arrives.
            if (ServerPaymentResult.Status == ResponseStatus.Ok)
            {
                //  Save the essential data to database
                SaveTransactionData(ServerPaymentResult, order, serverPayment.VendorTxCode);

                //  Add parameters to the dictionary
                dictionary.Add("VendorTxCode", serverPayment.VendorTxCode);
                // VPSTxId is handed back here with its braces, unlike the stored gateway
                // identifier.
                dictionary.Add("VPSTxId", ServerPaymentResult.VpsTxId);
                dictionary.Add("SecurityKey", ServerPaymentResult.SecurityKey);
                dictionary.Add("NextURL", ServerPaymentResult.NextUrl);
                dictionary.Add("TransactionDate", DateTime.Now);
                dictionary.Add("OrderID", order.OrderID);
                dictionary.Add("OrderAmount", order.OrderTotal);
                belvoVel.Services.Logging.LoggingService.Log("Transaction register response status is OK, client is sent Sagepay url and should be redirected" + ServerPaymentResult.Status + " OrderNumber: " + order.OrderNumber + " BasketXml: " + serverPayment.BasketXml, DateTime.Now, ServerPaymentResult.StatusDetail, "SagePayPaymentGatewayProvider.RegisterPayment");
            }
            else
            {
                // On any other status nothing is saved, and the caller receives only NextURL
                // pointing at failureUrl, so it must not expect the other keys.
                belvoVel.Services.Logging.LoggingService.Log("Transaction register result status = " + ServerPaymentResult.Status + " OrderNumber: " + order.OrderNumber + " BasketXml: " + serverPayment.BasketXml, DateTime.Now, ServerPaymentResult.StatusDetail, "SagePayPaymentGatewayProvider.RegisterPayment");

                //  Send error information to Payment Controller, which will redirect to failure page
                dictionary.Add("NextURL", _ps.Parameters["failureUrl"]);
            }
            return dictionary;
        }

        /// <summary>
        /// Represents an invalid response
        /// </summary>
        /// <param name="Reason"></param>
        /// <returns></returns>
        private HttpResponseMessage GetInvalidForm(string Reason)
        {
            // The body carries Status=INVALID, then a RedirectURL line with the reason appended as
            // StatusDetail. The HTTP status is 200 in every case, so the outcome travels only in
            // the body.
            string strResult = String.Format("Status={0}\n", "INVALID");
            strResult += String.Format("RedirectURL={0}&StatusDetail={1}", "www.shop.example", Reason);

            HttpResponseMessage r = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            r.Content = new StringContent(strResult, Encoding.UTF8, "text/plain");
            return r;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and writes them as uppercase hex, two digits per
        /// byte, giving 32 characters. Characters outside ASCII become '?' before hashing.
        /// Uppercase matters because ValidatePayment compares the result with VPSSignature using
        /// case-sensitive equality.
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Validates the payment, response is coming from SagePay through notification URL
        /// </summary>
        /// <param name="requestForm"></param>
        /// <returns></returns>
        public override Dictionary<string, object> ValidatePayment(System.Collections.Specialized.NameValueCollection requestForm)
        {
            // Any exception in this block, such as one caused by a missing VPSTxId, is logged and
            // answered with an INVALID reply that includes the exception message.
            try
            {
                string transactionStatus = requestForm["Status"];
                // Only an exact, case-sensitive "OK" takes the payment path; ABORT and every other
                // status go to the else branch.
                if (transactionStatus == "OK")
                {
                    //  Get VPSSignature value as string for use as comparison
                    string VPSSignature = requestForm["VPSSignature"];

                    //  Retrieve the transaction
                    Models.Transaction transaction = TransactionService.RetrieveTransactionByGatewayIdentifier(requestForm["VPSTxId"].Replace("{", string.Empty).Replace("}", string.Empty));
                    // A notification whose id matches no stored registration is rejected before
                    // any signature work is done.
                    if (transaction == null)
                    {
                        belvoVel.Services.Logging.LoggingService.Log("Transaction not found - Logged at 'Status == OK'", DateTime.Now, "Transaction not found with Sagepay transactionId: " + requestForm["VPSTxId"], "SagePayPaymentGatewayProvider.ValidatePayment");

                        var notFoundResponse = new Dictionary<string, object>();
                        notFoundResponse.Add("message", GetInvalidForm("Transaction not found"));
                        return notFoundResponse;
                    }

                    //  Fetch just the securitykey from the transaction.notes
                    Dictionary<string, string> dictionary = transaction.Notes.Split('|')[1]
                        .Split('&')
                        .Select(x => x.Split('='))
                        .ToDictionary(x => x[0], x => x[1]);

                    // The notes parsed above must still have the registration layout. After a
                    // successful validation they are overwritten, so a repeated OK notification
                    // for the same transaction fails at Split('|')[1] and ends in the catch
                    // block's INVALID reply.
                    StringBuilder transactionSecurityString = new StringBuilder();
                    // The signature input joins, in this fixed order, the posted fields, the
                    // lowercased vendor name and the stored security key. Reordering or changing
                    // any append changes the hash, and then every notification would fail the
                    // comparison. Fields that were not posted are null and append nothing.
                    transactionSecurityString.Append(requestForm["VPSTxId"]);
                    transactionSecurityString.Append(requestForm["VendorTxCode"]);
                    transactionSecurityString.Append(requestForm["Status"]);
                    transactionSecurityString.Append(requestForm["TxAuthNo"]);
                    // The vendor name is lowercased whatever its case in config.
                    transactionSecurityString.Append(_ps.Parameters["vendor"].ToLower());
                    transactionSecurityString.Append(requestForm["AVSCV2"]);
                    transactionSecurityString.Append(dictionary["securitykey"]);
                    transactionSecurityString.Append(requestForm["AddressResult"]);
                    transactionSecurityString.Append(requestForm["PostCodeResult"]);
                    transactionSecurityString.Append(requestForm["CV2Result"]);
                    transactionSecurityString.Append(requestForm["GiftAid"]);
                    transactionSecurityString.Append(requestForm["3DSecureStatus"]);

                    // PayPal only data
                    if (requestForm.AllKeys.Contains("CAVV"))
                    {
                        transactionSecurityString.Append(requestForm["CAVV"]);
                    }
                    if (requestForm.AllKeys.Contains("AddressStatus"))
                    {
                        transactionSecurityString.Append(requestForm["AddressStatus"]);
                    }
                    if (requestForm.AllKeys.Contains("PayerStatus"))
                    {
                        transactionSecurityString.Append(requestForm["PayerStatus"]);
                    }

                    transactionSecurityString.Append(requestForm["CardType"]);
                    transactionSecurityString.Append(requestForm["Last4Digits"]);
                    transactionSecurityString.Append(requestForm["DeclineCode"]);
                    transactionSecurityString.Append(requestForm["ExpiryDate"]);

                    // (Optional only in protocol v3.0 and v3.00)
                    if (requestForm.AllKeys.Contains("FraudResponse"))
                    {
                        transactionSecurityString.Append(requestForm["FraudResponse"]);
                    }

                    transactionSecurityString.Append(requestForm["BankAuthCode"]);

                    // The order is loaded before the comparison so that a mismatch can be logged
                    // with its order number.
                    var order = Services.Orders.OrderService.GetOrder(transaction.OrderID);
                    // On a mismatch, the transaction and order are left untouched and the gateway
                    // gets INVALID.
                    if (CalculateMD5Hash(transactionSecurityString.ToString()) != VPSSignature)
                    {
                        belvoVel.Services.Logging.LoggingService.Log("Security Key does not match saved key - Logged at 'Status == OK'", DateTime.Now, "OrderNumber: " + order.OrderNumber, "SagePayPaymentGatewayProvider.ValidatePayment");

                        var mismatchResponse = new Dictionary<string, object>();
                        mismatchResponse.Add("message", GetInvalidForm("Security Key does not match saved key"));
                        return mismatchResponse;
                    }

                    //  Update order transaction if everything matches
                    transaction.AuthorizationCode = requestForm["TxAuthNo"];
                    transaction.ModifiedBy = "SagePayPaymentGatewayProvider";
                    transaction.ModifiedOn = DateTime.Now;
                    // Overwriting Notes discards the stored security key, so this transaction
                    // cannot be verified a second time.
                    transaction.Notes = "Sage Pay Verification Completed";
                    transaction.TransactionDate = DateTime.Now;

                    //  Update transaction in database
                    TransactionService.UpdateTransaction(transaction);

                    //  Set order status to paid
                    order.OrderStatusID = order.OrderStatus.OrderStatusID;
                    order.OrderStatus = Services.Orders.OrderService.GetOrderStatus(3); //  Paid
                    // OrderDate is reset to the time of this confirmation.
                    order.OrderDate = DateTime.Now;
                    order.ModifiedOn = DateTime.Now;
                    order.ModifiedBy = "SagePayPaymentGatewayProvider";

                    var orderNote = new OrderNote
                    {
                        Note = "Order complete, customer completed Sagepay checkout",
                        OrderID = order.OrderID,
                        OrderStatus = order.OrderStatus.Name
                    };
                    // The note records the new status name, because OrderStatus was replaced just
                    // above.
                    order.Notes.Add(orderNote);

                    //  Update order
                    Services.Orders.OrderService.UpdateOrder(order);

                    belvoVel.Services.Logging.LoggingService.Log("Order complete, customer completed Sagepay checkout - Logged at 'Status == OK'", DateTime.Now, "OrderNumber: " + order.OrderNumber, "SagePayPaymentGatewayProvider.ValidatePayment");
                    
                    //  Send email to customer with important links
                    var dict = BusinessLogic.Messaging.GenerateDictionary.OrderConfirmationEmail(order.OrderGUID);
                    // The email goes out only after the order update succeeds. If sending throws,
                    // the catch block replies INVALID even though the order is already saved.
                    belvoVel.Services.Messaging.MessagingService.sendMessage(order.Email, "OrderConfirmation", dict);

                    //  Redirect customer to checkout for Order Confirmation
                    var redirectUrl = (string)belvoVel.Services.WorkFlows.WorkFlowService.ContinueWorkflow("Checkout", order.CheckoutStatus.Value, "Next");

                    // The success reply tells the gateway where to send the customer: the current
                    // host, then /checkout/, then the next step of the Checkout workflow, with the
                    // order GUID as a query value.
                    string strResult = String.Format("Status=OK\n");
                    strResult += String.Format("RedirectURL={0}/checkout/{1}?orderguid={2}", HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority), redirectUrl, order.OrderGUID.ToString());
                    var r = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                    r.Content = new StringContent(strResult, Encoding.UTF8, "text/plain");

                    var responseDictionary = new Dictionary<string, object>();
                    responseDictionary.Add("message", r);
                    return responseDictionary;
                }
                else
                {
                    //  The sage pay form is to redirect to this url when it's a result of a cancelled order

                    //  Get original transaction
                    Models.Transaction transaction = TransactionService.RetrieveTransactionByGatewayIdentifier(requestForm["VPSTxId"].Replace("{", string.Empty).Replace("}", string.Empty));
                    // Cancelled and other non-OK notifications also need a stored registration;
                    // unknown ids get INVALID.
                    if (transaction == null)
                    {
                        belvoVel.Services.Logging.LoggingService.Log("Transaction not found - Logged at Status does not equal OK", DateTime.Now, "Transaction not found with Sagepay transactionId: " + requestForm["VPSTxId"], "SagePayPaymentGatewayProvider.ValidatePayment");

                        var notFoundResponse = new Dictionary<string, object>();
                        notFoundResponse.Add("message", GetInvalidForm("Transaction not found"));
                        return notFoundResponse;
                    }

                    var order = Services.Orders.OrderService.GetOrder(transaction.OrderID);
                    // ABORT only adds a note to the order; the order status and the transaction
                    // stay as they were. The reply still says Status=INVALID but redirects to the
                    // paymentcancelled page on the current host.
                    if (transactionStatus == "ABORT")
                    {
                        var orderNote = new OrderNote
                        {
                            Note = "Customer cancelled order, did not complete sagepay checkout",
                            OrderID = order.OrderID,
                            OrderStatus = order.OrderStatus.Name
                        };
                        order.Notes.Add(orderNote);

                        //  Update order
                        Services.Orders.OrderService.UpdateOrder(order);

                        belvoVel.Services.Logging.LoggingService.Log("Customer cancelled order, did not complete sagepay checkout - Logged at 'Status == ABORT'", DateTime.Now, "OrderNumber: " + order.OrderNumber, "SagePayPaymentGatewayProvider.ValidatePayment");

                        string strResult = String.Format("Status=INVALID\n");
                        strResult += String.Format("RedirectURL={0}/{1}", HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority), "paymentcancelled");
                        var r = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                        r.Content = new StringContent(strResult, Encoding.UTF8, "text/plain");

                        var dictionary = new Dictionary<string, object>();
                        dictionary.Add("message", r);
                        return dictionary;
                    }

                    //  Else order was not cancelled and received an unexpected status
                    belvoVel.Services.Logging.LoggingService.Log("Transaction returned from Sagepay is invalid", DateTime.Now, "Transaction status is " + transactionStatus + " for orderNumber: " + order.OrderNumber, "SagePayPaymentGatewayProvider.ValidatePayment");
                }
            }
            catch (Exception ex)
            {
                belvoVel.Services.Logging.LoggingService.Log("Error occured during execution of ValidatePayment method", DateTime.Now, "Stack: " + ex.ToString(), "SagePayPaymentGatewayProvider.ValidatePayment");

                var errorResponse = new Dictionary<string, object>();
                errorResponse.Add("message", GetInvalidForm("Exception occured: " + ex.Message));
                return errorResponse;
            }

            // Reached only when a status other than OK or ABORT was logged inside the try. Such
            // orders get no note and no status change.
            var invalidResponse = new Dictionary<string, object>();
            invalidResponse.Add("message", GetInvalidForm("Invalid returned from Sagepay"));
            return invalidResponse;
        }

        /// <summary>
        /// Encrypts the Crypt content
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public override string EncryptContent(string content)
        {
            //  SagePay requires CBC block mode
            var cipher = new RijndaelManaged();
            // Key and block size are both 128 bits, and the same password bytes serve as key and
            // IV. The password must therefore encode to exactly 16 UTF-8 bytes, because
            // CreateEncryptor throws when the IV length does not match the block size.
            cipher.BlockSize = 128;
            cipher.KeySize = 128;
            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.PKCS7;

            //  The vendor's encryption password is both the key and the IV
            byte[] IV = Encoding.UTF8.GetBytes(_ps.Parameters["encryptionPassword"]);

            byte[] plain = Encoding.UTF8.GetBytes(content);
            byte[] bCipher = null;

            using (MemoryStream msCipher = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msCipher, cipher.CreateEncryptor(IV, IV), CryptoStreamMode.Write))
                {
                    csEncrypt.Write(plain, 0, plain.Length);
                    // FlushFinalBlock writes the PKCS7 padding before the buffer is read; without
                    // it the final block would be missing from ToArray.
                    csEncrypt.FlushFinalBlock();
                    // The result is '@' followed by uppercase hex, two characters per byte once
                    // BitConverter's dashes are removed. For example, "abc" pads to one 16-byte
                    // block and becomes a 33-character string.
                    bCipher = msCipher.ToArray();
                }
            }

            // We just want everything uppercase.
            return string.Concat("@", BitConverter.ToString(bCipher).Replace("-", string.Empty));
        }

        /// <summary>
        /// Not implemented for this gateway, and every call throws; payments go through
        /// RegisterPayment and ValidatePayment instead.
        /// </summary>
        public override bool ConfirmTransaction(object TransactionID, out Guid OrderGuid)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers must not query gateway details from this
        /// provider.
        /// </summary>
        public override IDictionary<string, object> GetGatewayDetails()
        {
            throw new NotSupportedException();
        }
    }
}
