/*
 * Exercises promotion administration over HTTP through one shared admin visitor, promotions and
 * VAT on baskets of the running site, and goals and rewards called directly on in-memory orders
 * from Fakes. Campaign, Promotion and Part build the JSON the service expects, and Part adds the
 * fields every goal or reward needs, with Type choosing the builder. CouponAndSpendCampaign builds
 * the enabled campaign both basket tests share, each with a unique coupon code. The SQL tax test
 * runs a copy of the site whose configuration selects the database tax provider.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using TelleNo.BusinessLogic.Promotions.Goals;
using TelleNo.BusinessLogic.Promotions.Rewards;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// The promotion admin jobs over HTTP, promotions and VAT worked out on baskets, and the
    /// goals and rewards. Campaigns a test makes current are switched off again at its end, so
    /// other tests' baskets get no rewards from them.
    /// </summary>
    [Collection("site")]
    public class PromotionTests
    {
        const string Api = "api/promotionwebservice/";
        static readonly DateTime Past = new DateTime(2020, 1, 1), Future = new DateTime(2099, 1, 1);
        /// <summary>
        /// One visitor, created when the class is first used and shared by every test for all admin
        /// calls.
        /// </summary>
        static readonly Visitor admin = Site.NewVisitor();

        /// <summary>
        /// Starts is always Past; id 0 creates a campaign, while SwitchOff passes an existing id
        /// with enabled false to the same endpoint. The answer is read as the campaign's id.
        /// </summary>
        static int Campaign(string name, DateTime ends, bool enabled = true, int id = 0)
        {
            return (int)admin.Post(Api + "CreateMarketingCampaign", new { MarketingCampaignId = id, Name = name, Starts = Past, Ends = ends, isEnabled = enabled });
        }

        static int Promotion(int campaignId, string name = "test")
        {
            return (int)admin.Post(Api + "CreatePromotion", new { PromotionId = 0, Name = name, isEnabled = true, MarketingCampaignId = campaignId });
        }

        /// <summary>A goal or reward as the builders read it (no CreatedOn: it is optional).</summary>
        static JObject Part(string type, int promotionId, object fields)
        {
            // Starts from the caller's fields, such as a Code, Amount or reward id, then
            // overwrites Type, Name, Description, dates and PromotionId, so a field of those names
            // in fields is replaced.
            var part = JObject.FromObject(fields);
            part["Type"] = type;
            part["Name"] = type;
            part["Description"] = "test";
            part["Starts"] = Past;
            part["Ends"] = Future;
            part["PromotionId"] = promotionId;
            return part;
        }

        internal static decimal Percent(JToken basket, decimal percent)
        {
            // Rounds with Math.Round's default, midpoint to even; e.g. subtotal 34.00, tax 6.80
            // and shipping 0 give 40.80, and 10% of that is 4.08.
            return Math.Round(((decimal)basket["SubTotal"] + (decimal)basket["TaxAmount"] + (decimal)basket["ShippingAmount"]) * percent / 100, 2);
        }

        static void AssertVat(JToken basket)
        {
            Assert.Equal(0.2m, (decimal)basket["TaxRate"]);
            // Exact equality, so the tax must be the unrounded 20% of the subtotal, e.g. 34.00
            // gives 6.80.
            Assert.Equal((decimal)basket["SubTotal"] * 0.2m, (decimal)basket["TaxAmount"]);
        }

        [Fact]
        public void CampaignsAreCreatedListedUpdatedAndDeleted()
        {
            int current = Campaign("current", Future, false);
            // Ends one day after Past, so it is already over; both campaigns are disabled, showing
            // that the current list goes by dates and not by the enabled flag.
            int ended = Campaign("ended", Past.AddDays(1), false);
            Func<string, int[]> ids = action => admin.Get(Api + action).Select(c => (int)c["MarketingCampaignId"]).ToArray();

            Assert.Contains(current, ids("GetAllCurrentMarketingCampaigns"));
            Assert.DoesNotContain(ended, ids("GetAllCurrentMarketingCampaigns"));
            Assert.Contains(ended, ids("GetAllMarketingCampaigns"));
            admin.Post(Api + "UpdateMarketingCampaign", new { MarketingCampaignId = ended, Name = "renewed", Starts = Past, Ends = Future, isEnabled = false });
            Assert.Equal("renewed", (string)admin.Get(Api + "GetMarketingCampaignById?marketingCampaignId=" + ended)["Name"]);
            // Moving its end to Future brings the renamed campaign back into the current list.
            Assert.Contains(ended, ids("GetAllCurrentMarketingCampaigns"));
            admin.Post(Api + "DeleteMarketingCampaign", new { MarketingCampaignId = ended });
            Assert.DoesNotContain(ended, ids("GetAllMarketingCampaigns"));
        }

        [Fact]
        public void PromotionsAreCreatedUpdatedListedByCampaignAndDeleted()
        {
            int campaign = Campaign("promotions", Future, false);
            int kept = Promotion(campaign, "kept"), dropped = Promotion(campaign, "dropped");
            admin.Post(Api + "UpdatePromotion", new { PromotionId = kept, Name = "renamed", isEnabled = false, MarketingCampaignId = campaign });
            admin.Post(Api + "DeletePromotion", new { PromotionId = dropped });

            // Single proves the deletion: only the renamed promotion is left in its campaign, with
            // the update's name and disabled flag.
            var promotion = admin.Get(Api + "GetAllPromotionsByMarketingCampaignId?marketingCampaignId=" + campaign).Single();
            Assert.Equal(kept, (int)promotion["PromotionId"]);
            Assert.Equal("renamed", (string)promotion["Name"]);
            Assert.False((bool)promotion["isEnabled"]);
        }

        [Fact]
        public void GoalsAreCreatedReadUpdatedAndDeleted()
        {
            int promotion = Promotion(Campaign("goals", Future, false));
            // CreateGoal answers the new goal's id; the spend goal keeps its id in the JSON so the
            // same object can be updated and later deleted.
            int coupon = (int)admin.Post(Api + "CreateGoal", Part("CouponCode", promotion, new { PromotionGoalID = 0, Code = "G1" }));
            var spend = Part("SpendMoreThan", promotion, new { PromotionGoalID = 0, Amount = 50 });
            spend["PromotionGoalID"] = (int)admin.Post(Api + "CreateGoal", spend);
            spend["Amount"] = 75.5m;
            admin.Post(Api + "UpdatePromotionGoal", spend);

            Assert.Equal("G1", (string)admin.Get(Api + "GetGoalById?goalId=" + coupon)["Code"]);
            Assert.Equal(75.5m, (decimal)admin.Get(Api + "GetGoalById?goalId=" + spend["PromotionGoalID"])["Amount"]);
            Assert.Contains(coupon, admin.Get(Api + "GetAllGoals").Select(g => (int)g["PromotionGoalID"]));
            admin.Post(Api + "DeletePromotionGoal", spend);
            // After deleting the spend goal, the coupon goal is all that is left on the promotion.
            Assert.Equal(new[] { coupon }, admin.Get(Api + "GetAllGoalsByPromotionId?promotionId=" + promotion).Select(g => (int)g["PromotionGoalID"]));

            // A kind the builders do not know is converted as it is, which fails.
            var unknown = admin.Send(HttpMethod.Post, Api + "CreateGoal", Part("BuyBundle", promotion, new { PromotionGoalID = 0, Bundle = "1" }));
            // BuyBundle is a goal class, yet CreateGoal fails with a 500 whose body mentions
            // JObject.
            Assert.Equal(500, (int)unknown.StatusCode);
            Assert.Contains("JObject", unknown.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RewardsAreCreatedReadUpdatedAndDeleted()
        {
            int promotion = Promotion(Campaign("rewards", Future, false));
            var percent = Part("PercentOffOrder", promotion, new { PromotionRewardID = 0, DiscountPercent = 10 });
            percent["PromotionRewardID"] = (int)admin.Post(Api + "CreateReward", percent);
            var free = Part("FreeProduct", promotion, new { PromotionRewardID = 0, ProductID = 1140, Quantity = 1 });
            free["PromotionRewardID"] = (int)admin.Post(Api + "CreateReward", free);
            percent["DiscountPercent"] = 12.5m;
            admin.Post(Api + "UpdatePromotionReward", percent);

            var read = admin.Get(Api + "GetRewardById?rewardId=" + percent["PromotionRewardID"]);
            Assert.Equal(12.5m, (decimal)read["DiscountPercent"]);
            // Part sends no CreatedOn, so this one-hour window checks that the service stamped it
            // on creation.
            Assert.True((DateTime)read["CreatedOn"] > DateTime.Now.AddHours(-1));
            Assert.Equal(1140, (int)admin.Get(Api + "GetRewardById?rewardId=" + free["PromotionRewardID"])["ProductID"]);
            admin.Post(Api + "DeletePromotionReward", free);
            // Only the PercentOffOrder reward is left after FreeProduct is deleted.
            Assert.Equal("PercentOffOrder", (string)admin.Get(Api + "GetAllRewardsByPromotionId?promotionId=" + promotion).Single()["RewardName"]);
        }

        /// <summary>
        /// A coupon promotion (10% off) and a spend-more-than-30 promotion (5% off and a free cap)
        /// in one current campaign, after a promotion for another code; each basket gets only the
        /// rewards of the goal it meets.
        /// </summary>
        internal static int CouponAndSpendCampaign(string code)
        {
            // Enabled by default and ending in Future, so it is current for every basket on the
            // site until SwitchOff.
            int campaign = Campaign("basket", Future);
            int other = Promotion(campaign), coupon = Promotion(campaign), spend = Promotion(campaign);
            // The other promotion's code is the real one plus X, so a basket using the real code
            // must not meet it.
            admin.Post(Api + "CreateGoal", Part("CouponCode", other, new { PromotionGoalID = 0, Code = code + "X" }));
            admin.Post(Api + "CreateGoal", Part("CouponCode", coupon, new { PromotionGoalID = 0, Code = code }));
            admin.Post(Api + "CreateReward", Part("PercentOffOrder", coupon, new { PromotionRewardID = 0, DiscountPercent = 10 }));
            admin.Post(Api + "CreateGoal", Part("SpendMoreThan", spend, new { PromotionGoalID = 0, Amount = 30 }));
            admin.Post(Api + "CreateReward", Part("PercentOffOrder", spend, new { PromotionRewardID = 0, DiscountPercent = 5 }));
            admin.Post(Api + "CreateReward", Part("FreeProduct", spend, new { PromotionRewardID = 0, ProductID = 1140, Quantity = 1 }));
            return campaign;
        }

        internal static void SwitchOff(int campaign)
        {
            Campaign("basket", Future, false, campaign);
        }

        [Fact]
        public void BasketGetsItsCouponRewardOnceAndVat()
        {
            // A fresh Guid in N format, 32 hex digits, makes the code unique to this run, so no
            // leftover campaign's coupon matches it.
            string code = "C" + Guid.NewGuid().ToString("N");
            int campaign = CouponAndSpendCampaign(code);
            try
            {
                var shopper = Site.NewVisitor();
                shopper.AddLine("MUG01", 2, workflow: "basket");
                var basket = shopper.Get("api/orderwebservice/GetCurrentCustomerOrder");
                AssertVat(basket);
                // Two mugs make 17.00, below the spend goal's 30, and without a coupon no discount
                // applies.
                Assert.Empty(basket["Discounts"]);

                shopper.Post("api/orderwebservice/AssignCouponCode", new { couponCode = code, executeWorkflow = "basket" });
                // Adding to the line already there works the discount out again, not a second one.
                shopper.AddLine("MUG01", 2, workflow: "basket");
                basket = shopper.Get("api/orderwebservice/GetCurrentCustomerOrder");
                // Four mugs at 8.50 make 34.00; though that is above 30, only the coupon's 10%
                // discount and no CAP01 line are expected.
                Assert.Equal(34.00m, (decimal)basket["SubTotal"]);
                AssertVat(basket);
                Assert.Equal(code, (string)basket["CouponCode"]);
                Assert.Equal(Percent(basket, 10), (decimal)basket["Discounts"].Single()["DiscountAmount"]);
                Assert.DoesNotContain(basket["OrderLines"], l => (string)l["Sku"] == "CAP01");
            }
            finally
            {
                SwitchOff(campaign);
            }
        }

        [Fact]
        public void SpendGoalGivesItsOwnRewardsOnANewBasket()
        {
            int campaign = CouponAndSpendCampaign("C" + Guid.NewGuid().ToString("N"));
            try
            {
                var shopper = Site.NewVisitor();
                shopper.AddLine("TS01", 2, workflow: "basket");
                var basket = shopper.Get("api/orderwebservice/GetCurrentCustomerOrder");
                // Two TS01 make 40.00, above 30, so the basket carries the 5% discount and the
                // free product as a CAP01 line priced 0.
                Assert.Equal(40.00m, (decimal)basket["SubTotal"]);
                AssertVat(basket);
                Assert.Equal(Percent(basket, 5), (decimal)basket["Discounts"].Single()["DiscountAmount"]);
                Assert.Equal(0m, (decimal)basket["OrderLines"].Single(l => (string)l["Sku"] == "CAP01")["PricePaid"]);
            }
            finally
            {
                SwitchOff(campaign);
            }
        }

        [Fact]
        public void SpendMoreThanGoalNeedsASubtotalAboveItsAmount()
        {
            // The goal is strict: 50 exceeds 49.99, but 50 does not exceed 50, while 50.01 does.
            var goal = new SpendMoreThan { Amount = 49.99m };
            Assert.True(goal.IsAchieved(Fakes.Order(Fakes.Line("A", 1, 50m))));
            goal.Amount = 50m;
            Assert.False(goal.IsAchieved(Fakes.Order(Fakes.Line("A", 1, 50m))));
            Assert.True(goal.IsAchieved(Fakes.Order(Fakes.Line("A", 1, 50.01m))));
        }

        static Models.OrderLine Line(int productId, int quantity)
        {
            // Every line costs 10 a unit; ProductID is set for the goals to match on, and Total is
            // given LineTotal's value.
            var line = Fakes.Line("P" + productId, quantity, 10m);
            line.ProductID = productId;
            line.Total = line.LineTotal;
            return line;
        }

        [Fact]
        public void BundleAndProductQuantityGoals()
        {
            // Bundle ids are comma separated, spaces allowed, and line order does not matter;
            // three units of 5 do not make up 5 and 7, a repeated id is not met by quantity 2, and
            // a bundle left unset is not met.
            Assert.True(new BuyBundle { Bundle = "5, 7" }.IsAchieved(Fakes.Order(Line(7, 1), Line(5, 1))));
            Assert.False(new BuyBundle { Bundle = "5,7" }.IsAchieved(Fakes.Order(Line(5, 3))));
            Assert.False(new BuyBundle { Bundle = "5,5" }.IsAchieved(Fakes.Order(Line(5, 2))));
            Assert.False(new BuyBundle().IsAchieved(Fakes.Order(Line(5, 1))));

            var threeOfFive = new BuyXofProduct { ProductId = 5, Quantity = 3 };
            // Quantities of one product add up across lines, 2 plus 1 meeting 3, other products do
            // not count, and a goal without a Quantity is not met by 2 units.
            Assert.True(threeOfFive.IsAchieved(Fakes.Order(Line(5, 4))));
            Assert.False(threeOfFive.IsAchieved(Fakes.Order(Line(5, 2), Line(6, 5))));
            Assert.False(new BuyXofProduct { ProductId = 5 }.IsAchieved(Fakes.Order(Line(5, 2))));
            Assert.True(threeOfFive.IsAchieved(Fakes.Order(Line(5, 2), Line(6, 1), Line(5, 1))));
        }

        [Fact]
        public void OrderLineRewardsDiscountTheMatchingLinesFromTheirAttributes()
        {
            var order = Fakes.Order(Line(5, 2), Line(6, 1));
            var amount = new AmountOffOrderLine();
            amount.Apply(order);
            // With no attributes set, Apply discounts nothing.
            Assert.Empty(order.OrderLines.SelectMany(l => l.Discounts));

            amount.Attributes.Add("DiscountProductID", 5);
            amount.Attributes.Add("DiscountAmount", 1.5m);
            amount.Attributes.Add("DiscountType", "AmountOffOrderLine");
            amount.Apply(order);
            var percent = new PercentOffOrderLine();
            percent.Attributes.Add("DiscountProductID", 6);
            // DiscountPercent here is a fraction: 0.25 of product 6's 10.00 line gives 2.50.
            percent.Attributes.Add("DiscountPercent", 0.25m);
            percent.Attributes.Add("DiscountType", "PercentOffOrderLine");
            percent.Apply(order);

            // The amount discount is 1.5 for product 5's whole two-unit line, not per unit, and
            // both rewards leave the order-level Discounts empty.
            Assert.Equal(1.5m, order.OrderLines.First().Discounts.Single().DiscountAmount);
            Assert.Equal(2.50m, order.OrderLines.Last().Discounts.Single().DiscountAmount);
            Assert.Empty(order.Discounts);
            Assert.Throws<NotSupportedException>(() => new FixedRateDiscount().Apply(order));
        }
        [Fact]
        public void SqlBasicTaxRateComesByCountyStateThenCountry()
        {
            // A copy of the site whose default tax provider is the database-backed one.
            string copy = Site.CopyOfSite(Path.Combine(Path.GetTempPath(), "telleno-sqltax-site"), Path.Combine("config", "TelleNo", "elvavelCommerce.config"),
                config => config.Replace("defaultTaxProvider=\"simpleFlatRateTaxProvider\"", "defaultTaxProvider=\"sqlBasicTaxProvider\""));
            // Country T1 gets 0.075 with no county and 0.5 for county North, so the address's
            // county decides which row applies.
            Site.Sql("TelleNo", "INSERT INTO elvavelTaxRate (CountryCode, CountyState, Rate) VALUES (@p0, NULL, @p1), (@p0, @p2, @p3)", "T1", 0.075m, "North", 0.5m);

            using (Site.StartAnother(8083, "localhost", copy))
            {
                var shopper = Site.NewVisitor("http://localhost:8083/");
                shopper.GiveAddresses("Tax", "Payer", "T1", "North");
                var basket = shopper.AddLine("MUG01", 1, workflow: "basket");
                Assert.Equal(0.5m, (decimal)basket["TaxRate"]);
                // One mug at 8.50 taxed at 0.5 gives 4.25.
                Assert.Equal(4.25m, (decimal)basket["TaxAmount"]);

                // The country's rate, on the subtotal: 17.00 x 0.075.
                shopper.GiveAddresses("Tax", "Payer", "T1", "South");
                // Changing the quantity reruns the basket workflow with the South address; no row
                // names South, so the country's 0.075 applies, and 1.275 is expected as 1.28.
                shopper.Post("api/orderwebservice/UpdateOrderLineQuantity", new { orderLineId = (int)basket["OrderLines"][0]["OrderLineID"], quantity = 2, executeWorkflow = "basket" });
                Assert.Equal(1.28m, (decimal)shopper.Get("api/orderwebservice/GetCurrentCustomerOrder")["TaxAmount"]);
            }
        }
    }
}
