/*
 * Each test builds its objects in memory, mostly orders and lines from Fakes, calls the rule and
 * asserts on the result; the class is in no xUnit collection, so xUnit may run it alongside the
 * site tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using belvoVel;
using belvoVel.Models;
using belvoVel.Services;
using TelleNo.BusinessLogic.Promotions.Goals;
using TelleNo.BusinessLogic.Promotions.Rewards;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Rules that need no host: licence refusal, money rounding, XML round trips and the
    /// promotion goals and rewards.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void LicenseManagerRefusesWrongAndEmptyKeys()
        {
            Fakes.Prime();
            Assert.False(LicenseManager.Activate("TelleNo:1.0.0.0:shop.example:ABCDE-FGHIJ-KLMNO-PQRST"));
            Assert.False(LicenseManager.Activate("TelleNo:1.0.0.0:shop.example:"));
            // Both a well-formed key and one whose code part is empty are refused, and the refusal
            // is written to the log that Fakes.Logged exposes.
            Assert.Contains("Licence Code verification error", Fakes.Logged);
        }

        [Fact]
        public void OrderTotalsAddLinesTaxShippingLessDiscounts()
        {
            var order = Fakes.Order(Fakes.Line("A", 3, 1.333m), Fakes.Line("B", 1, 10m));
            order.TaxAmount = 2.5m;
            order.ShippingAmount = 4.999m;
            order.Discounts.Add(new Models.Discount { DiscountAmount = 1m });

            // 3 × 1.333 is 3.999, yet 3.99 is expected, not the 4.00 that rounding would give.
            Assert.Equal(3.99m, order.OrderLines.First().LineTotal);
            Assert.Equal(13.99m, order.SubTotal);
            // 4.999 set as shipping reads back as 5.00.
            Assert.Equal(5.00m, order.ShippingAmount);
            // 13.99 subtotal + 2.50 tax + 5.00 shipping − 1.00 discount = 20.49; ItemsCount adds
            // the quantities, 3 + 1.
            Assert.Equal(20.49m, order.OrderTotal);
            Assert.Equal(4, order.ItemsCount);
        }

        [Fact]
        public void ProviderArgumentsAndAttributesRoundTripThroughXml()
        {
            var args = new ProviderArguments { { "sku", "TSHIRT" }, { "quantity", 2 } };
            var serializer = new XmlSerializer(typeof(ProviderArguments));
            var writer = new StringWriter();
            serializer.Serialize(writer, args);
            var back = (ProviderArguments)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal("TSHIRT", back["sku"]);
            // Assert.Equal on the object compares with Equals, so the quantity must come back as
            // the integer 2, not the string "2".
            Assert.Equal(2, back["quantity"]);

            // A nested dictionary is imported as DataTypeAttributes and written and read back too.
            var imported = new ProviderArguments();
            imported.Import(new System.Collections.Generic.Dictionary<string, object> { { "attributes", new System.Collections.Generic.Dictionary<string, object> { { "size", "M" } } } });
            writer = new StringWriter();
            serializer.Serialize(writer, imported);
            back = (ProviderArguments)serializer.Deserialize(new StringReader(writer.ToString()));
            // The cast fails unless the nested value comes back as DataTypeAttributes.
            Assert.Equal("M", ((DataTypeAttributes)back["attributes"]).GetSafeString("size"));

            var attributes = new DataTypeAttributes { { "size", "M" }, { "colour", "red" } };
            var copy = new DataTypeAttributes();
            copy.Deserialize(attributes.Serialize());
            Assert.Equal("M", copy.GetSafeString("size"));
            Assert.Equal("red", copy.GetSafeString("colour"));
            // GetSafeString returns the given default for a missing key.
            Assert.Equal("none", copy.GetSafeString("missing", "none"));
        }

        [Fact]
        public void CouponCodeGoalMatchesExactlyAndKeepsAWrongCode()
        {
            var goal = new CouponCode { Code = "SAVE10" };
            var order = Fakes.Order(Fakes.Line("A", 1, 10m));
            order.CouponCode = "SAVE10";
            Assert.True(goal.IsAchieved(order));
            order.CouponCode = "save10";
            // Matching is case-sensitive, and the failed check leaves the order's code unchanged.
            Assert.False(goal.IsAchieved(order));
            Assert.Equal("save10", order.CouponCode);
        }

        [Fact]
        public void OrderRewardsAddDiscounts()
        {
            var order = Fakes.Order(Fakes.Line("A", 2, 40m));
            new PercentOffOrder { DiscountPercent = 15 }.Apply(order);
            // 15% of 2 × 40.00 = 80.00 is 12.00; the 5.00 amount then adds a second discount for
            // 17.00.
            Assert.Equal(12.00m, order.DiscountAmount);
            new AmountOffOrder { DiscountAmount = 5m }.Apply(order);
            Assert.Equal(17.00m, order.DiscountAmount);
            new AmountOffOrder { DiscountAmount = 0m }.Apply(order);
            // A zero amount adds no discount, so only the two earlier ones remain.
            Assert.Equal(2, order.Discounts.Count);
        }
    }
}
