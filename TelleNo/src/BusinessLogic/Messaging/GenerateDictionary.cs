/*
 * Builds string-keyed dictionaries of order values, each key a lower-case placeholder name for a
 * message template. Each public method loads the order from its GUID with OrderService.GetOrder.
 * OrderShipped reuses OrderConfirmationEmail and adds two keys to its result, so the order is
 * fetched twice on that path. OrderConfirmationEmail flattens the addresses, contact details and
 * totals, and renders the order lines both as HTML rows and as plain text. Dictionary.Add throws
 * on a repeated key, so every key added later must differ from those already present.
 */
using TelleNo.Models;
using TelleNo.Services.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace TelleNo.BusinessLogic.Messaging
{
    public class GenerateDictionary
    {
        public static Dictionary<string, string> OrderShipped(Guid orderGuid)
        {
            var order = OrderService.GetOrder(orderGuid);
            var dict = OrderConfirmationEmail(orderGuid);
            // These two keys do not occur in the confirmation set, which Add would otherwise
            // reject.
            dict.Add("ordershippedfirstname", order.ShippingAddress.FirstName);
            dict.Add("ordershippedlastname", order.ShippingAddress.LastName);

            return dict;
        }

        /// <summary>
        /// Holds the shipping names, the order number and the note text as given; a null note is
        /// kept, since dictionary values accept null.
        /// </summary>
        public static Dictionary<string, string> OrderNote(Guid orderGuid, string orderNote)
        {
            var dict = new Dictionary<string, string>();

            var order = OrderService.GetOrder(orderGuid);
            dict.Add("firstname", order.ShippingAddress.FirstName);
            dict.Add("lastname", order.ShippingAddress.LastName);
            dict.Add("ordernumber", order.OrderNumber);
            dict.Add("note", orderNote);

            return dict;
        }

        public static Dictionary<string, string> OrderConfirmationEmail(Guid orderGuid)
        {
            var dict = new Dictionary<string, string>();

            var order = OrderService.GetOrder(orderGuid);
	        dict.Add("billingfirstname", order.BillingAddress.FirstName);
	        dict.Add("billinglastname", order.BillingAddress.LastName);
	        dict.Add("billingaddress1", order.BillingAddress.Address1);
	        dict.Add("billingaddress2", order.BillingAddress.Address2);
	        dict.Add("billingcity", order.BillingAddress.City);
	        dict.Add("billingcounty", order.BillingAddress.CountyState);
            dict.Add("billingpostcode", order.BillingAddress.ZipCode);
            dict.Add("billingcountry", order.BillingAddress.Country);
            dict.Add("shippingfirstname", order.ShippingAddress.FirstName);
            dict.Add("shippinglastname", order.ShippingAddress.LastName);
            dict.Add("shippingaddress1", order.ShippingAddress.Address1);
            dict.Add("shippingaddress2", order.ShippingAddress.Address2);
            dict.Add("shippingcity", order.ShippingAddress.City);
            dict.Add("shippingcounty", order.ShippingAddress.CountyState);
            dict.Add("shippingpostcode", order.ShippingAddress.ZipCode);
            dict.Add("shippingcountry", order.ShippingAddress.Country);
            dict.Add("phone", order.BillingAddress.Phone);
            dict.Add("email", order.Email);
            dict.Add("ordernumber", order.OrderNumber);
            // The slash is the current culture's date separator, so where that separator is a
            // slash, day 5 of month 3 comes out as 05/03 followed by the four-digit year.
            dict.Add("orderdate",String.Format("{0:dd/MM/yyyy}", order.OrderDate));
            // Last() throws on an order with no transactions, so a confirmation needs at least
            // one; the final transaction supplies both the payment method and the gateway ID.
            dict.Add("paymentmethod", order.Transactions.Last().TransactionType);
            dict.Add("transactionid", order.Transactions.Last().GatewayIdentifier);

	        // The loop fills two outputs together: HTML rows through the HtmlTextWriter over
	        // textWriter, and a plain-text block in stringBuilder.
	        var stringBuilder = new StringBuilder();
            var textWriter = new StringWriter();
            using(var writer = new HtmlTextWriter(textWriter))
            {
	            foreach(var item in order.OrderLines)
	            {
		            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
		            // Style attributes queue up for the next RenderBeginTag, so this font size and
		            // the nowrap below land on the first cell, not the row; later cells get only
		            // nowrap.
		            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "100%");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
		            writer.RenderBeginTag(HtmlTextWriterTag.Td);
		            writer.Write(item.ProductName);
		            writer.RenderEndTag();
                    writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
		            writer.RenderBeginTag(HtmlTextWriterTag.Td);
		            writer.Write(item.Sku);
		            writer.RenderEndTag();
                    writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
		            writer.RenderBeginTag(HtmlTextWriterTag.Td);
		            // The symbol is joined to the decimal's default text with no fixed number of
		            // places, e.g. symbol $ and 9.5m give $9.5.
		            writer.Write(order.Currency.Symbol + item.PricePaid);
		            writer.RenderEndTag();
                    writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
		            writer.RenderBeginTag(HtmlTextWriterTag.Td);
		            writer.Write(item.Quantity);
		            writer.RenderEndTag();
                    writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
		            writer.RenderBeginTag(HtmlTextWriterTag.Td);
		            writer.Write(order.Currency.Symbol + item.LineTotal);
		            writer.RenderEndTag();
		            // Closes the row; each order line gives one tr of five cells: name, SKU, unit
		            // price, quantity and line total.
		            writer.RenderEndTag();

		            stringBuilder.Append("Product Name");
		            stringBuilder.AppendLine();
		            stringBuilder.Append(item.ProductName);
		            stringBuilder.AppendLine();
		            stringBuilder.Append("Product Code");
		            stringBuilder.AppendLine();
		            stringBuilder.Append(item.Sku);
		            stringBuilder.AppendLine();
		            stringBuilder.Append("Unit Price");
		            stringBuilder.AppendLine();
		            stringBuilder.Append(order.Currency.Symbol + item.PricePaid);
		            stringBuilder.AppendLine();
		            stringBuilder.Append("Qty");
		            stringBuilder.AppendLine();
		            stringBuilder.Append(item.Quantity);
		            stringBuilder.AppendLine();
		            stringBuilder.Append("Sub-Total");
		            stringBuilder.AppendLine();
		            stringBuilder.Append(order.Currency.Symbol + item.LineTotal);
		            stringBuilder.AppendLine();
		            stringBuilder.Append("===========================================================");
		            stringBuilder.AppendLine();
	            }
            }

	        // Only tr elements are written, with no table tag, so the template must wrap them;
	        // with no order lines both forms are empty strings.
	        dict.Add("orderinfohtml", textWriter.ToString());
	        dict.Add("orderinfoplain", stringBuilder.ToString());

	        dict.Add("subtotal", order.Currency.Symbol + order.SubTotal);
	        dict.Add("shipping", order.Currency.Symbol + order.ShippingAmount);
	        dict.Add("shippingmethod", order.FulfillmentOption.Service);
	        // The discount key is added either way: null when the amount is zero or less,
	        // otherwise text such as "Discount applied : -$5" for 5 with symbol $.
	        if (order.DiscountAmount > 0)
	        {
	            dict.Add("discount", string.Concat("Discount applied : -", order.Currency.Symbol, order.DiscountAmount));
	        }
	        else
	        {
	            dict.Add("discount", null);
	        }
            dict.Add("total", order.Currency.Symbol + order.OrderTotal);

            return dict;
        }
    }
}
