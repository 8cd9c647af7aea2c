/*
 * Reads and writes marketing campaigns, promotions, goals, rewards and coupons through an Entity
 * Framework context kept one per HTTP request, and applies rewards to an order. The constructor
 * loads the provider's services entry and the promotions section from the mapped configuration
 * file, so the provider can only be built inside a request. ApplyRewards walks from campaigns
 * dated for now to their enabled promotions, then to each promotion's goals, and when a goal
 * inside its date window is achieved it applies that promotion's in-window rewards to the order.
 * The Create methods also serve as updates, choosing insert or update by whether the entity's ID
 * is 0, and the Update methods only call them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using belvoVel.Services;
using TelleNo.BusinessLogic.Promotions.Goals;
using TelleNo.BusinessLogic.Promotions.Rewards;
using TelleNo.Config;
using TelleNo.Models;
using System.Configuration;
using System;
using System.Linq;
using System.Data.Entity;
using System.Web;

namespace TelleNo.Services.Promotion
{
	/// <summary>
	/// Default promotion provider storing marketing campaigns,
	/// promotions, coupons, goals and rewards in the database.
	/// </summary>
	internal class StandardPromotionProvider : PromotionProvider
	{

        #region "DbContext"

        /// <summary>
        /// Entity Framework context for the promotion data; the eight goal and reward types
        /// configured below each get a table of their own, and the five sets are the entry points
        /// for every query in this class.
        /// </summary>
        public class dbContext : DbContext
        {
            /// <summary>
            /// Takes either a full connection string or a "name=..." reference, passed straight to
            /// DbContext.
            /// </summary>
            public dbContext(string conn) : base(conn)
            { }

            /// <summary>
            /// Uses the connection string named umbracoDbDSN from the application configuration,
            /// not the elvavelCommerce.config file.
            /// </summary>
            public dbContext() : base("name=umbracoDbDSN")
            { }

            /// <summary>
            /// Entity Framework builds the model once per context type and caches it, so a table
            /// name changed here takes effect only after the application restarts.
            /// </summary>
            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                modelBuilder.Entity<CouponCode>().ToTable("elvavelGoal_CouponCode");
                modelBuilder.Entity<SpendMoreThan>().ToTable("elvavelGoal_SpendMoreThan");
                modelBuilder.Entity<BuyBundle>().ToTable("elvavelGoal_BuyBundle");
                modelBuilder.Entity<BuyXfromCategory>().ToTable("elvavelGoal_BuyXfromCategory");
                modelBuilder.Entity<BuyXofProduct>().ToTable("elvavelGoal_BuyXofProduct");
                modelBuilder.Entity<PercentOffOrder>().ToTable("elvavelReward_PercentOffOrder");
                modelBuilder.Entity<FreeProduct>().ToTable("elvavelReward_FreeProduct");
                modelBuilder.Entity<AmountOffOrder>().ToTable("elvavelReward_AmountOffOrder");
                base.OnModelCreating(modelBuilder);
            }

            public DbSet<MarketingCampaign> MarketingCampaigns { get; set; }
            public DbSet<TelleNo.Models.Promotion> Promotions { get; set; }
            public DbSet<PromotionGoal> PromotionGoals { get; set; }
            public DbSet<PromotionReward> PromotionRewards { get; set; }
            public DbSet<Coupon> Coupons { get; set; }
        }
        #endregion

        private ProviderSettings _ps;
        /// <summary>
        /// Loaded once at construction; the goal and reward factory methods look up CLR type names
        /// in it, so later edits to the config file are not seen by this instance.
        /// </summary>
        private PromotionsSection _promoSec;

		private bool _IsActive;

		/// <summary>
		/// Read-only here; its value comes only from the isActive parameter read in the
		/// constructor.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				return _IsActive;
			}

		}

		public StandardPromotionProvider()
		{
			ServicesSection servicesSection = ProviderUtils.GetServiceSection();
			// The entry is always looked up under the fixed key standardPromotionProvider,
			// whatever name Initialize later receives.
			_ps = servicesSection.PromotionProviders["standardPromotionProvider"];
			// Convert.ToBoolean accepts "true" or "false" in any letter case; any other text
			// throws FormatException and the provider is not created.
			_IsActive = Convert.ToBoolean(_ps.Parameters["isActive"]);
            _promoSec = ProviderUtils.GetPromotionSection();
 		}

        //Per Http Request DbContext
        private dbContext Db
        {
            get
            {             
                // One context per request, stored in HttpContext.Items under "cxtPromotion"; every
                // method called during the same request shares it, so entities loaded by one call
                // stay tracked for the next. Outside a request HttpContext.Current is null and
                // this throws.
                if (!HttpContext.Current.Items.Contains("cxtPromotion"))
                {
                    HttpContext.Current.Items.Add("cxtPromotion", new dbContext());
                }
                return (dbContext)HttpContext.Current.Items["cxtPromotion"];
            }
        }

		#region overridden methods
		public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			// A missing name falls back to the default so base.Initialize, which rejects an empty
			// name, can succeed.
			if (string.IsNullOrEmpty(name))
			{
				name = "standardPromotionProvider";
			}

			// Add a default "description" attribute to config if the
			// attribute doesn't exist or is empty
			if (string.IsNullOrEmpty(config["description"]))
			{
				// Remove comes first because NameValueCollection.Add appends to an existing key
				// rather than replacing its value.
				config.Remove("description");
				config.Add("description", "Standard Promotion Provider");
			}

			// Call the base class's Initialize method
			base.Initialize(name, config);
		}

        /// <summary>
        /// The goal passed in only supplies GoalName, which must be a key in the promotions
        /// section's Goals; if Type.GetType cannot resolve the configured type name it returns null
        /// and Activator.CreateInstance throws.
        /// </summary>
        private PromotionGoal CreateGoalInstanceFromConfig(PromotionGoal goal)
        {
            string GoalCLRType = _promoSec.Goals[goal.GoalName].Type;
            Type t = Type.GetType(GoalCLRType);
            return (PromotionGoal)Activator.CreateInstance(t);
        }

        /// <summary>
        /// Same lookup as for goals, keyed by RewardName in the Rewards section.
        /// </summary>
        private PromotionReward CreateRewardInstanceFromConfig(PromotionReward reward)
        {
            string RewardCLRType = _promoSec.Rewards[reward.RewardName].Type;
            Type t = Type.GetType(RewardCLRType);
            return (PromotionReward)Activator.CreateInstance(t);
        }


		public override Order ApplyRewards(Order order)
		{

            // Campaigns whose Starts/Ends window contains the current time; the isEnabled check
            // comes next, in memory.
            var currentMarketingCampaigns = GetCurrentMarketingCampaigns();

            if (currentMarketingCampaigns != null && currentMarketingCampaigns.Count() > 0)
            {

                //Get all active promotions for current MarketingCampaigns

                List<Models.Promotion> activePromotions = new List<Models.Promotion>();

                foreach(var mc in currentMarketingCampaigns)
                {
                    if (mc.isEnabled)
                    {
                        // Only promotions that are enabled inside enabled campaigns are collected;
                        // a disabled campaign hides all its promotions, even enabled ones.
                        activePromotions.AddRange(GetAllPromotionsByMarketingCampaignId(mc.MarketingCampaignId).Where(p => p.isEnabled));
                    }
                }

                if (activePromotions.Count() > 0)
                {
                    //Get all goals and rewards for active promotions

                    List<PromotionGoal> appliedGoals = new List<PromotionGoal>();
                    foreach (var p in activePromotions)
                    {
                        appliedGoals.AddRange(GetAllGoalsByPromotionId(p.PromotionId));
                    }

                    if (appliedGoals.Count() > 0)
                    {
                        foreach (var g in appliedGoals)
                        {
                            PromotionGoal goal = CreateGoalInstanceFromConfig(g); //Hack - but needed for Linq OfType Code...
                            // The goal is loaded again by ID from the request's context, and this
                            // loaded instance is the one whose dates and IsAchieved are used.
                            goal = GetGoalById(g.PromotionGoalID);

                            // Both ends are inclusive and use the web server's local clock, while
                            // the campaign filter runs inside the database query.
                            if (DateTime.Now >= goal.Starts && DateTime.Now <= goal.Ends)
                            {
                                // A goal that is met triggers the rewards of its own promotion.
                                if (goal.IsAchieved(order)) //Spend amount,minimum,name etc.
                                {
                                    List<PromotionReward> appliedRewards = new List<PromotionReward>();
                                    // Rewards are looked up by the goal's PromotionId, so an
                                    // achieved goal triggers only the rewards of its own
                                    // promotion.
                                    appliedRewards.AddRange(GetAllRewardsByPromotionId(goal.PromotionId));

                                    if (appliedRewards.Count() > 0)
                                    {
                                        foreach (var reward in appliedRewards)
                                        {
                                            PromotionReward r = CreateRewardInstanceFromConfig(reward); //Hack - but needed for Linq OfType ...
                                            r = GetRewardById(reward.PromotionRewardID);

                                            // Each reward has its own date window; a reward
                                            // outside it is skipped while the others are still
                                            // applied.
                                            if (DateTime.Now >= r.Starts && DateTime.Now <= r.Ends)
                                            {
                                                r.Apply(order);
                                            }
                                        }
                                        // Returns after the first achieved goal whose promotion
                                        // has any reward, even when every reward was outside its
                                        // dates, so later goals are never checked. With two
                                        // promotions that each have a met goal, only the one
                                        // listed first gets its rewards; the queries request no
                                        // ordering, so which comes first depends on the database.
                                        return order; //return
                                    }
                                }
                            }

                        }
                    }

                }

            }

            // Reached when nothing matched or the only achieved goals had no rewards; the order
            // comes back unchanged.
            return order;
		}

		/// <summary>
		/// Ignores the arguments and returns the order untouched; no rewards are applied on this
		/// path.
		/// </summary>
		public override Order ApplyRewards(Order order, ProviderArguments arguments)
		{
			//Custom promotion action is really for use of scripting promotions with code...

			
			return order;
		}


        public override IEnumerable<TelleNo.Models.MarketingCampaign> GetAllMarketingCampaigns()
        {
            return (from c in Db.MarketingCampaigns select c).ToList();
        }

        public override IEnumerable<TelleNo.Models.MarketingCampaign> GetCurrentMarketingCampaigns()
        {
            // Entity Framework translates DateTime.Now inside the query, so the database server's
            // clock decides here; both ends are inclusive.
            return (from c in Db.MarketingCampaigns where DateTime.Now >= c.Starts && DateTime.Now <= c.Ends select c).ToList();
        }

        public override int CreateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
                                    
            // An ID of 0 means a new row; any other ID updates every mapped column of the existing
            // row.
            if(marketingCampaign.MarketingCampaignId == 0)
            {
               //Create
                Db.Entry(marketingCampaign).State = EntityState.Added;
                
            }
            else{
               //Update
                Db.Entry(marketingCampaign).State = EntityState.Modified;
            }

            // For an insert, Entity Framework writes the generated key back into the entity, which
            // is what the return below reads; an update whose row does not exist throws here.
            Db.SaveChanges();

            return marketingCampaign.MarketingCampaignId;
        }

        public override MarketingCampaign GetMarketingCampaignById(int marketingCampaignId)
        {
            // Returns null when no campaign has that ID; the other Get...ById methods behave the
            // same.
            return (from c in Db.MarketingCampaigns where c.MarketingCampaignId == marketingCampaignId select c).FirstOrDefault<MarketingCampaign>();
        }

        public override int CreatePromotion(TelleNo.Models.Promotion promotion)
        {
            if (promotion.PromotionId == 0)
            {
                //Create
                Db.Entry(promotion).State = EntityState.Added;
            }
            else
            {
                //Update
                Db.Entry(promotion).State = EntityState.Modified;
            }

            Db.SaveChanges();

            return promotion.PromotionId;
        }

        public override IEnumerable<TelleNo.Models.Promotion> GetAllPromotions()
        {
            return (from c in Db.Promotions select c).ToList();
        }

        public override Models.Promotion GetPromotionById(int promotionId)
        {
            return (from p in Db.Promotions where p.PromotionId == promotionId select p).FirstOrDefault();
        }

        public override IEnumerable<TelleNo.Models.Promotion> GetAllPromotionsByMarketingCampaignId(int marketingCampaignId)
        {
            return (from p in Db.Promotions where p.MarketingCampaignId == marketingCampaignId select p).ToList();
        }

        public override MarketingCampaign GetMarketingCampaignByName(string name)
        {
            // Nothing here requires names to be unique; the first match found is returned, or
            // null.
            return (from mc in Db.MarketingCampaigns where mc.Name == name select mc).FirstOrDefault();
        }

        public override IEnumerable<Coupon> GetAllCoupons()
        {
            return Db.Coupons.ToList();
        }

        public override IEnumerable<Coupon> GetAllCouponsByPromotionId(int promotionId)
        {
            return (from c in Db.Coupons where c.PromotionId == promotionId select c).ToList();
        }

        public override IEnumerable<PromotionGoal> GetAllGoals()
        {
            return (from c in Db.PromotionGoals select c).ToList<PromotionGoal>();
        }

        public override int CreateGoal(PromotionGoal goal)
        {
                        
            if(goal.PromotionGoalID == 0)
            {
               //Create
                Db.Entry(goal).State = EntityState.Added;
            }
            else{
               //Update
                Db.Entry(goal).State = EntityState.Modified;
            }

            Db.SaveChanges();

            return goal.PromotionGoalID;
        }

        public override IEnumerable<PromotionGoal> GetAllGoalsByPromotionId(int promotionId)
        {
            return (from g in Db.PromotionGoals where g.PromotionId == promotionId select g).ToList<PromotionGoal>();
        }

        public override IEnumerable<PromotionReward> GetAllRewards()
        {
            // Returns the query itself rather than a list, so it runs each time it is enumerated,
            // against the request's context.
            return (from r in Db.PromotionRewards select r);
        }

        public override IEnumerable<PromotionReward> GetAllRewardsByPromotionId(int promotionId)
        {
            return (from r in Db.PromotionRewards where r.PromotionId == promotionId select r).ToList<PromotionReward>();
        }


        public override PromotionGoal GetGoalById(int goalId)
        {
            return (from g in Db.PromotionGoals where g.PromotionGoalID == goalId select g).FirstOrDefault<PromotionGoal>();
        }

        public override PromotionReward GetRewardById(int rewardId)
        {
            return (from r in Db.PromotionRewards where r.PromotionRewardID == rewardId select r).FirstOrDefault<PromotionReward>();
        }

        public override void UpdateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            // Delegates to CreateMarketingCampaign, so a campaign with ID 0 is inserted rather
            // than updated.
            CreateMarketingCampaign(marketingCampaign);
        }

        public override void DeleteMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            // Remove only accepts tracked entities, so a detached one is attached first;
            // SaveChanges then throws if no row with that key exists.
            if (Db.Entry(marketingCampaign).State == EntityState.Detached) Db.MarketingCampaigns.Attach(marketingCampaign);
            Db.MarketingCampaigns.Remove(marketingCampaign);
            Db.SaveChanges();
        }

        public override void UpdatePromotion(TelleNo.Models.Promotion promotion)
        {
            CreatePromotion(promotion);
        }

        public override void DeletePromotion(TelleNo.Models.Promotion promotion)
        {
            if (Db.Entry(promotion).State == EntityState.Detached) Db.Promotions.Attach(promotion);
            Db.Promotions.Remove(promotion);
            Db.SaveChanges();
        }

        public override void UpdatePromotionGoal(PromotionGoal goal)
        {
            CreateGoal(goal);
        }

        public override void DeletePromotionGoal(PromotionGoal goal)
        {
            if (Db.Entry(goal).State == EntityState.Detached) Db.PromotionGoals.Attach(goal);
            Db.PromotionGoals.Remove(goal);
            Db.SaveChanges();
        }

        public override void UpdatePromotionReward(PromotionReward reward)
        {
            CreateReward(reward);
        }

        public override void DeletePromotionReward(PromotionReward reward)
        {
            if (Db.Entry(reward).State == EntityState.Detached) Db.PromotionRewards.Attach(reward);
            Db.PromotionRewards.Remove(reward);
            Db.SaveChanges();
        }

        /// <summary>
        /// Same insert-or-update rule as CreateGoal, keyed on PromotionRewardID.
        /// </summary>
        public override int CreateReward(PromotionReward reward)
        {
                        
            if(reward.PromotionRewardID == 0)
            {
               //Create
                Db.Entry(reward).State = EntityState.Added;
            }
            else{
               //Update
                Db.Entry(reward).State = EntityState.Modified;
            }

            Db.SaveChanges();

            return reward.PromotionRewardID;
        }



		#endregion

	}

}
