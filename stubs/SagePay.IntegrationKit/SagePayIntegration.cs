// A small working replacement for the SagePay .NET integration kit (outside code, not served).
// Builds a Server protocol 3.00 transaction registration, POSTs it form-urlencoded to the gateway URL
// and reads the reply (one Name=Value pair per line). Network and HTTP failures give Status=Error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using SagePay.IntegrationKit.Messages;

namespace SagePay.IntegrationKit
{
    public class SagePayIntegration
    {
        /// <summary>Timeout of the registration POST, in milliseconds.</summary>
        public int TimeoutMilliseconds { get; set; } = 30000;

        public IServerPayment ServerPaymentRequest()
        {
            return new ServerPayment();
        }

        public IServerPaymentResult GetServerPaymentRequest(IServerPayment payment, string url)
        {
            if (payment == null) throw new ArgumentNullException(nameof(payment));
            if (string.IsNullOrEmpty(url))
                return Failed(ResponseStatus.Error, "No gateway URL configured");

            byte[] body = Encoding.UTF8.GetBytes(BuildRequest(payment));
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                request.Timeout = TimeoutMilliseconds;
                request.ServicePoint.Expect100Continue = false;
                using (Stream s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                    return Parse(ReadAll(response));
            }
            catch (WebException ex)
            {
                // An HTTP error reply may still carry a Status/StatusDetail body.
                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (response)
                    {
                        var result = Parse(ReadAll(response));
                        if (result.Status != ResponseStatus.Error || result.StatusDetail != NoStatus)
                            return result;
                        return Failed(ResponseStatus.Error, "HTTP " + (int)response.StatusCode + " from gateway: " + ex.Message);
                    }
                }
                return Failed(ResponseStatus.Error, "Gateway not reached: " + ex.Message);
            }
            catch (Exception ex) when (ex is IOException || ex is UriFormatException || ex is NotSupportedException)
            {
                return Failed(ResponseStatus.Error, "Gateway not reached: " + ex.Message);
            }
        }

        /// <summary>The registration's form fields, in Server protocol names, url-encoded.</summary>
        internal static string BuildRequest(IServerPayment p)
        {
            var fields = new List<KeyValuePair<string, string>>();
            void Add(string name, string value)
            {
                if (value != null) fields.Add(new KeyValuePair<string, string>(name, value));
            }

            Add("VPSProtocol", ProtocolText(p.VpsProtocol));
            Add("TxType", TxTypeText(p.TransactionType));
            Add("Vendor", p.Vendor);
            Add("VendorTxCode", p.VendorTxCode);
            Add("Amount", p.Amount.ToString("0.00", CultureInfo.InvariantCulture));
            Add("Currency", p.Currency);
            Add("Description", p.Description);
            Add("NotificationURL", p.NotificationUrl);
            Add("BillingSurname", p.BillingSurname);
            Add("BillingFirstnames", p.BillingFirstnames);
            Add("BillingAddress1", p.BillingAddress1);
            Add("BillingCity", p.BillingCity);
            Add("BillingPostCode", p.BillingPostCode);
            Add("BillingCountry", p.BillingCountry);
            if (!string.IsNullOrEmpty(p.BillingState)) Add("BillingState", p.BillingState);
            Add("DeliverySurname", p.DeliverySurname);
            Add("DeliveryFirstnames", p.DeliveryFirstnames);
            Add("DeliveryAddress1", p.DeliveryAddress1);
            Add("DeliveryCity", p.DeliveryCity);
            Add("DeliveryPostCode", p.DeliveryPostCode);
            Add("DeliveryCountry", p.DeliveryCountry);
            if (!string.IsNullOrEmpty(p.DeliveryState)) Add("DeliveryState", p.DeliveryState);
            Add("BasketXML", p.BasketXml);

            var sb = new StringBuilder();
            foreach (var f in fields)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
            }
            return sb.ToString();
        }

        private const string NoStatus = "No Status in gateway reply";

        /// <summary>Reads "Name=Value" lines (the value may itself contain '=').</summary>
        internal static ServerPaymentResult Parse(string reply)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in (reply ?? string.Empty).Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
            }

            string status;
            if (!values.TryGetValue("Status", out status))
                return Failed(ResponseStatus.Error, NoStatus);

            string value;
            return new ServerPaymentResult
            {
                Status = StatusFromText(status.Trim()),
                StatusDetail = values.TryGetValue("StatusDetail", out value) ? value : null,
                VpsTxId = values.TryGetValue("VPSTxId", out value) ? value : null,
                SecurityKey = values.TryGetValue("SecurityKey", out value) ? value : null,
                NextUrl = values.TryGetValue("NextURL", out value) ? value : null
            };
        }

        private static ResponseStatus StatusFromText(string status)
        {
            switch (status.ToUpperInvariant())
            {
                case "OK": return ResponseStatus.Ok;
                case "OK REPEATED": return ResponseStatus.OkRepeated;
                case "MALFORMED": return ResponseStatus.Malformed;
                case "INVALID": return ResponseStatus.Invalid;
                default: return ResponseStatus.Error;
            }
        }

        private static string ProtocolText(ProtocolVersion v)
        {
            switch (v)
            {
                case ProtocolVersion.v300: return "3.00";
                default: throw new ArgumentOutOfRangeException(nameof(v));
            }
        }

        private static string TxTypeText(TransactionType t)
        {
            switch (t)
            {
                case TransactionType.Payment: return "PAYMENT";
                case TransactionType.Deferred: return "DEFERRED";
                case TransactionType.Authenticate: return "AUTHENTICATE";
                default: throw new ArgumentOutOfRangeException(nameof(t));
            }
        }

        private static ServerPaymentResult Failed(ResponseStatus status, string detail)
        {
            return new ServerPaymentResult { Status = status, StatusDetail = detail };
        }

        private static string ReadAll(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
