/*
 * Runs a "Checkout" workflow for the current customer's order through two POST endpoints.
 * StartCheckout starts the workflow only once, saves the returned status on the order and reports
 * its position. CheckoutStep reads an operation from posted JSON and moves that stored workflow
 * on, so StartCheckout must run first.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using belvoVel.Services.WorkFlows;
using TelleNo.Services.Orders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelleNo.Controllers.api
{
    public class CheckoutWebServiceController : ApiController
    {
        [HttpPost]
        public string StartCheckout()
        {
            var currentOrder = OrderService.GetCurrentCustomerOrder();
            // A repeat call finds the status already set and only reports the current position.
            if (currentOrder.CheckoutStatus.HasValue == false)
            {
                currentOrder.CheckoutStatus = WorkFlowService.BeginExecute("Checkout");
                // Saving the order keeps the status for later CheckoutStep calls.
                OrderService.UpdateOrder(currentOrder);
            }

            return (string)WorkFlowService.GetWorkflowPosition("Checkout", currentOrder.CheckoutStatus.Value);
        }

        [HttpPost]
        public string CheckoutStep(JObject json)
        {
            var currentOrder = OrderService.GetCurrentCustomerOrder();
            if (currentOrder.CheckoutStatus.HasValue)
            {
                var data = JsonConvert.DeserializeObject<dynamic>(json.ToString());
                string operation = data.operation;
                // Matching ignores case, so "next" is treated as "NEXT".
                switch (operation.ToUpper())
                {
                    case "NEXT":
                        return (string)WorkFlowService.ContinueWorkflow("Checkout", currentOrder.CheckoutStatus.Value, "NEXT");
                    case "BACK":
                        return (string)WorkFlowService.ContinueWorkflow("Checkout", currentOrder.CheckoutStatus.Value, "BACK");
                    case "GOTO":
                        // For GOTO, the posted location is passed on as the workflow's target.
                        string toLocation = (string)data.location;
                        return (string)WorkFlowService.ContinueWorkflow("Checkout", currentOrder.CheckoutStatus.Value, toLocation);
                }

                // Any operation other than NEXT, BACK or GOTO gets this message.
                return "Operation not supported";
            }
            return "Run StartCheckout to begin checkout process";
        }
    }
}
