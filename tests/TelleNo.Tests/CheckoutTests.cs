/*
 * Walks the checkout web service's step machine through one visitor's session, where each
 * CheckoutStep reply is either the name of the step reached or a message.
 */
using Xunit;

namespace TelleNo.Tests
{
    [Collection("site")]
    public class CheckoutTests
    {
        const string Api = "api/checkoutwebservice/";

        /// <summary>
        /// Posts an operation, plus the target step for GOTO, and returns the reply as a string.
        /// </summary>
        static string Step(Visitor visitor, string operation, string location = null)
        {
            return (string)visitor.Post(Api + "CheckoutStep", new { operation, location });
        }

        [Fact]
        public void StartCheckoutBeginsOnceOnANewBasketAndThenReturnsTheCurrentStep()
        {
            // The visitor's basket is made by StartCheckout's own request.
            var visitor = Site.NewVisitor();
            Assert.Equal("customerdetails", (string)visitor.Post(Api + "StartCheckout"));
            Assert.NotNull((System.Guid?)visitor.Get("api/orderwebservice/GetCurrentCustomerOrder")["CheckoutStatus"]);

            Assert.Equal("shipping", Step(visitor, "NEXT"));
            // A second StartCheckout does not restart the checkout: it answers the step already
            // reached.
            Assert.Equal("shipping", (string)visitor.Post(Api + "StartCheckout"));
        }

        [Fact]
        public void CheckoutStepsWalkToFinalAcrossRequests()
        {
            var visitor = Site.NewVisitor();
            Assert.Equal("Run StartCheckout to begin checkout process", Step(visitor, "NEXT"));
            visitor.Post(Api + "StartCheckout");

            // Lower-case next advances just as NEXT does.
            Assert.Equal("shipping", Step(visitor, "next"));
            Assert.Equal("payment", Step(visitor, "NEXT"));
            Assert.Equal("shipping", Step(visitor, "BACK"));
            Assert.Equal("confirmation", Step(visitor, "GOTO", "confirmation"));
            Assert.Equal("Operation not supported", Step(visitor, "JUMP"));
            // JUMP left the step at confirmation, so NEXT from there reaches final.
            Assert.Equal("final", Step(visitor, "NEXT"));
        }
    }
}
