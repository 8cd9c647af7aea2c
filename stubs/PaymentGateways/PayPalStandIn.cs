// Stand-in for PayPal (a billing service that cannot be reached here): the IPN validation post-back.
// The shop posts the IPN form back with cmd=_notify-validate; this answers "INVALID" - it never says a
// payment is good on its own. Only a test's own call to POST /_stand-in/verify?txn_id=X makes the NEXT
// validation of that txn_id answer "VERIFIED". PDT (cmd=_notify-synch) always answers "FAIL".
using System;
using System.Collections.Generic;
using System.Net;

namespace PaymentGateways
{
    internal class PayPalStandIn
    {
        private readonly object _lock = new object();
        private readonly HashSet<string> _verifyNext = new HashSet<string>(StringComparer.Ordinal);

        public void Handle(Request request, HttpListenerResponse response)
        {
            if (request.Path.StartsWith("/_stand-in/", StringComparison.Ordinal))
            {
                Control(request, response);
                return;
            }

            if (request.Method != "POST")
            {
                // The customer's browser would be sent here to pay; nothing is paid at a stand-in.
                Http.Text(response, 200, "<html><body><h1>PayPal stand-in</h1><p>No payment can be made here.</p></body></html>", "text/html; charset=utf-8");
                return;
            }

            string cmd = request.FormValue("cmd");
            if (cmd == "_notify-validate")
            {
                string txnId = request.FormValue("txn_id");
                bool verified;
                lock (_lock)
                {
                    verified = txnId != null && _verifyNext.Remove(txnId);
                }
                string answer = verified ? "VERIFIED" : "INVALID";
                Console.WriteLine("[paypal] IPN validation txn_id=" + txnId + " -> " + answer);
                Http.Text(response, 200, answer);
            }
            else if (cmd == "_notify-synch")
            {
                Console.WriteLine("[paypal] PDT tx=" + request.FormValue("tx") + " -> FAIL");
                Http.Text(response, 200, "FAIL\n");
            }
            else
            {
                Console.WriteLine("[paypal] POST " + request.Path + " cmd=" + cmd + " -> INVALID");
                Http.Text(response, 200, "INVALID");
            }
        }

        private void Control(Request request, HttpListenerResponse response)
        {
            if (request.Path == "/_stand-in/verify" && request.Method == "POST")
            {
                string txnId = request.QueryValue("txn_id") ?? request.FormValue("txn_id");
                if (string.IsNullOrEmpty(txnId)) { Http.Text(response, 400, "txn_id is required"); return; }
                lock (_lock) _verifyNext.Add(txnId);
                Console.WriteLine("[paypal] control: next validation of txn_id=" + txnId + " answers VERIFIED");
                Http.Text(response, 200, "OK");
            }
            else
            {
                Http.Text(response, 404, "unknown control endpoint");
            }
        }
    }
}
