// Stand-in for SagePay (a billing service that cannot be reached here): the Server protocol 3.00 transaction
// registration. A well-formed registration gets Status=OK, a fresh VPSTxId, SecurityKey and a NextURL on this
// stand-in's own payment page; anything else gets Status=INVALID with a StatusDetail. It never reports a
// payment on its own (it sends no notifications). A test may read what was issued with
// GET /_stand-in/transaction?VendorTxCode=X (or ?VPSTxId=X, or no query for the latest), with the BasketXML it
// was sent, and send its own notification, signed with that SecurityKey.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PaymentGateways
{
    internal class SagePayStandIn
    {
        private class Registration
        {
            public string VendorTxCode, VpsTxId, SecurityKey, Vendor, Amount, Currency, NotificationUrl, NextUrl, BasketXml;
        }

        private readonly string _baseUrl;
        private readonly object _lock = new object();
        private readonly List<Registration> _registrations = new List<Registration>();

        public SagePayStandIn(string baseUrl) { _baseUrl = baseUrl; }

        public void Handle(Request request, HttpListenerResponse response)
        {
            if (request.Path.StartsWith("/_stand-in/", StringComparison.Ordinal))
                Control(request, response);
            else if (request.Path.StartsWith("/pay/", StringComparison.Ordinal) || request.Method != "POST")
                // Where NextURL sends the customer; no card is taken and nothing is reported from here.
                Http.Text(response, 200, "<html><body><h1>SagePay stand-in</h1><p>No payment can be made here.</p></body></html>", "text/html; charset=utf-8");
            else
                Register(request, response);
        }

        private void Register(Request request, HttpListenerResponse response)
        {
            string problem = Check(request);
            if (problem != null)
            {
                Console.WriteLine("[sagepay] registration INVALID: " + problem);
                Http.Text(response, 200, "VPSProtocol=3.00\r\nStatus=INVALID\r\nStatusDetail=" + problem + "\r\n");
                return;
            }

            var reg = new Registration
            {
                VendorTxCode = request.FormValue("VendorTxCode"),
                VpsTxId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}",
                SecurityKey = RandomKey(10),
                Vendor = request.FormValue("Vendor"),
                Amount = request.FormValue("Amount"),
                Currency = request.FormValue("Currency"),
                NotificationUrl = request.FormValue("NotificationURL"),
                BasketXml = request.FormValue("BasketXML")
            };
            reg.NextUrl = _baseUrl + "/pay/" + reg.VpsTxId.Trim('{', '}');

            lock (_lock)
            {
                if (Find(reg.VendorTxCode, null) != null)
                {
                    Http.Text(response, 200, "VPSProtocol=3.00\r\nStatus=INVALID\r\nStatusDetail=4042 : The VendorTxCode has been used before.\r\n");
                    return;
                }
                _registrations.Add(reg);
            }

            Console.WriteLine("[sagepay] registered VendorTxCode=" + reg.VendorTxCode + " Amount=" + reg.Amount + " " + reg.Currency + " -> VPSTxId=" + reg.VpsTxId);
            Http.Text(response, 200,
                "VPSProtocol=3.00\r\n" +
                "Status=OK\r\n" +
                "StatusDetail=2014 : The Transaction was Registered Successfully.\r\n" +
                "VPSTxId=" + reg.VpsTxId + "\r\n" +
                "SecurityKey=" + reg.SecurityKey + "\r\n" +
                "NextURL=" + reg.NextUrl + "\r\n");
        }

        /// <summary>The first problem with a registration, or null if it is well formed.</summary>
        private static string Check(Request r)
        {
            // Sage Pay's real Server registration also requires Description and the billing
            // surname, first names, address, city, post code and country, but this stub checks
            // only the fields below and accepts a registration without them.
            string protocol = r.FormValue("VPSProtocol");
            if (string.IsNullOrEmpty(protocol)) return "3000 : The VPSProtocol is missing.";
            if (protocol != "3.00") return "3001 : The VPSProtocol " + protocol + " is not supported.";

            string txType = r.FormValue("TxType");
            if (string.IsNullOrEmpty(txType)) return "3002 : The TxType is missing.";
            if (txType != "PAYMENT" && txType != "DEFERRED" && txType != "AUTHENTICATE") return "3003 : The TxType " + txType + " is not valid.";

            if (string.IsNullOrEmpty(r.FormValue("Vendor"))) return "3004 : The Vendor is missing.";
            if (string.IsNullOrEmpty(r.FormValue("VendorTxCode"))) return "3005 : The VendorTxCode is missing.";

            string amount = r.FormValue("Amount");
            decimal value;
            if (string.IsNullOrEmpty(amount)) return "3006 : The Amount is missing.";
            if (!decimal.TryParse(amount, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value) || value <= 0m)
                return "3007 : The Amount " + amount + " is not a valid amount.";

            if (string.IsNullOrEmpty(r.FormValue("Currency"))) return "3008 : The Currency is missing.";
            if (string.IsNullOrEmpty(r.FormValue("NotificationURL"))) return "3009 : The NotificationURL is missing.";
            return null;
        }

        private void Control(Request request, HttpListenerResponse response)
        {
            if (request.Path != "/_stand-in/transaction" || request.Method != "GET")
            {
                Http.Text(response, 404, "unknown control endpoint");
                return;
            }

            Registration reg;
            lock (_lock)
            {
                string code = request.QueryValue("VendorTxCode"), id = request.QueryValue("VPSTxId");
                reg = code == null && id == null
                    ? (_registrations.Count > 0 ? _registrations[_registrations.Count - 1] : null)
                    : Find(code, id);
            }
            if (reg == null) { Http.Text(response, 404, "no such registration"); return; }

            Http.Text(response, 200,
                "VendorTxCode=" + reg.VendorTxCode + "\n" +
                "VPSTxId=" + reg.VpsTxId + "\n" +
                "SecurityKey=" + reg.SecurityKey + "\n" +
                "Vendor=" + reg.Vendor + "\n" +
                "Amount=" + reg.Amount + "\n" +
                "Currency=" + reg.Currency + "\n" +
                "NotificationURL=" + reg.NotificationUrl + "\n" +
                "NextURL=" + reg.NextUrl + "\n" +
                "BasketXML=" + reg.BasketXml + "\n");
        }

        /// <summary>A registration by VendorTxCode or by VPSTxId (with or without braces); caller holds the lock.</summary>
        private Registration Find(string vendorTxCode, string vpsTxId)
        {
            string id = vpsTxId == null ? null : vpsTxId.Trim('{', '}');
            foreach (var reg in _registrations)
            {
                if (vendorTxCode != null && reg.VendorTxCode == vendorTxCode) return reg;
                if (id != null && string.Equals(reg.VpsTxId.Trim('{', '}'), id, StringComparison.OrdinalIgnoreCase)) return reg;
            }
            return null;
        }

        private static string RandomKey(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var sb = new StringBuilder(length);
            foreach (byte b in bytes) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }
    }
}
