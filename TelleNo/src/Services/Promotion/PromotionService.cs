using System;
using System.Configuration;
using System.Web.Configuration;
using System.Web;
using System.Collections.Generic;
using System.Data.SqlClient;
using belvoVel.Services;

namespace TelleNo.Services.Promotion
{
	using TelleNo.Models;

	public class PromotionService
	{
		#region Properties

        private static PromotionServiceSection sec = null;

		private static PromotionProvider _provider = null;
		private static PromotionProviderCollection _providers = null;
		private static object _lock = new object();

		/// <summary>
		/// Gets the PromotionProvider selected in configuration based on Type value.
		/// </summary>
		/// <value>The PromotionProvider.</value>
		public static PromotionProvider Provider
		{
			get
			{
				LoadProviders();
				return _provider;
			}
		}

		/// <summary>
		/// Gets a collection of the PromotionProviders.
		/// </summary>
		/// <value>The PromotionProviders.</value>
		public static PromotionProviderCollection Providers
		{
			get
			{
				LoadProviders();
				return _providers;
			}
		}

		#endregion
		
		#region Private Methods

        /// <summary>
        /// Load providers.
        /// </summary>
        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_provider == null)
            {
                lock (_lock)
                {
                    // Do this again to make sure _provider is still null
                    if (_provider == null)
                    {
                        ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                        configMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
                        
                        System.Configuration.Configuration config =
                        ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

                        ConfigurationSectionGroup root = config.GetSectionGroup("elvavelCommerce");

                        Config.ServicesSection section =
                            (Config.ServicesSection)root.Sections["services"];
                                                
                        // Load registered providers and point _provider to the default provider
                        _providers = new PromotionProviderCollection();

                        ProvidersHelper.InstantiateProviders(section.PromotionProviders, _providers, typeof(PromotionProvider));

                        _provider = (PromotionProvider)_providers["standardPromotionProvider"];
                    }
                }
            }
        }

		#endregion

		#region Rewards
        
		/// <summary>
		/// Used to apply any open and current rewards.
		/// </summary>
		/// <param name="order">the order to get relevant rewards for.</param>
		/// <returns></returns>
		public static Order ApplyRewards(Order order) 
        {
			LoadProviders();
			foreach (PromotionProvider pp in _providers)
			{
				if (pp.IsActive)
				{
                    pp.ApplyRewards(order);                        
				}
			}
			return order;
		}

		public static Order ApplyRewards(Order order, ProviderArguments arguments)
		{
			LoadProviders();
			foreach (PromotionProvider pp in _providers)
			{
				if (pp.IsActive)
				{
					pp.ApplyRewards(order, arguments);
				}
			}
			return order;
		}

		#endregion
		
		#region Marketing Campaigns

        /// <summary>
        /// Gets all marketing campaigns.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<MarketingCampaign> GetAllMarketingCampaigns()
        {
            return Provider.GetAllMarketingCampaigns();
        }

        /// <summary>
        /// Gets the current marketing campaigns.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<MarketingCampaign> GetCurrentMarketingCampaigns()
        {
            return Provider.GetCurrentMarketingCampaigns();
        }

        /// <summary>
        /// Creates a new marketing campaign
        /// </summary>
        /// <param name="marketingCampaign"></param>
        /// <returns></returns>
        public static int CreateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            return Provider.CreateMarketingCampaign(marketingCampaign);
        }

        /// <summary>
        /// Gets a marketing campaign based on the name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static MarketingCampaign GetMarketingCampaignByName(string name)
        {
            return Provider.GetMarketingCampaignByName(name);
        }

        /// <summary>
        /// Gets a marketing campaign based on the id.
        /// </summary>
        /// <param name="marketingCampaignId"></param>
        /// <returns></returns>
        public static MarketingCampaign GetMarketingCampaignById(int marketingCampaignId)
        {
            return Provider.GetMarketingCampaignById(marketingCampaignId);
        }
                
        #endregion

        #region Promotions

        /// <summary>
        /// Creates a new promotion
        /// </summary>
        /// <param name="promotion"></param>
        /// <returns></returns>
        public static int CreatePromotion(Promotion promotion)
        {
            return Provider.CreatePromotion(promotion);
        }
        
        /// <summary>
        /// Gets all promotions based on a marketing campaign id.
        /// </summary>
        /// <param name="marketingCampaignId"></param>
        /// <returns></returns>
        public static IEnumerable<Promotion> GetAllPromotionsByMarketingCampaignId(int marketingCampaignId)
        {
            return Provider.GetAllPromotionsByMarketingCampaignId(marketingCampaignId);
        }
        
        #endregion

		#region Coupons

		/// <summary>
		/// Gets all coupons.
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<Coupon> GetAllCoupons()
		{
			return Provider.GetAllCoupons();
		}

		/// <summary>
		/// Gets all coupons based on a promotion id.
		/// </summary>
		/// <param name="promotionId"></param>
		/// <returns></returns>
		public static IEnumerable<Coupon> GetAllCouponsByPromotionId(int promotionId)
		{
			return Provider.GetAllCouponsByPromotionId(promotionId);
		}

		#endregion

		#region PromotionGoal

        /// <summary>
        /// Gets all promotion goals
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<PromotionGoal> GetAllGoals()
        {
            return Provider.GetAllGoals();
        }

        /// <summary>
        /// Creates a new goal.
        /// </summary>
        /// <param name="goal"></param>
        /// <returns>ID of newly added promotion goal.</returns>
        public static int CreateGoal(PromotionGoal goal)
        {
            return Provider.CreateGoal(goal);
        }

        /// <summary>
        /// Gets a goal based on an id.
        /// </summary>
        /// <param name="goal"></param>
        /// <returns>ID may not exist.</returns>
        public static PromotionGoal GetGoalById(int goalId)
        {
            return Provider.GetGoalById(goalId);
        }

        /// <summary>
        /// Gets all goals for a particular promotion id.
        /// </summary>
        /// <param name="promotionId"></param>
        /// <returns></returns>
        public static IEnumerable<PromotionGoal> GetAllGoalsByPromotionId(int promotionId)
        {
            return Provider.GetAllGoalsByPromotionId(promotionId);
        }

        #endregion

		#region PromotionReward

        /// <summary>
        /// Gets all rewards.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<PromotionReward> GetAllRewards()
        {
            return Provider.GetAllRewards();
        }

        /// <summary>
        /// Gets all rewards based on a promotion id.
        /// </summary>
        /// <param name="promotionId"></param>
        /// <returns></returns>
        public static IEnumerable<PromotionReward> GetAllRewardsByPromotionId(int promotionId)
        {
            return Provider.GetAllRewardsByPromotionId(promotionId);
        }

        /// <summary>
        /// Gets a reward based on an id.
        /// </summary>
        /// <param name="goal"></param>
        /// <returns>ID may not exist.</returns>
        public static PromotionReward GetRewardById(int rewardId)
        {
            return Provider.GetRewardById(rewardId);
        }

		#endregion
        
		#region Methods

		#region Update

        /// <summary>
        /// Updates a marketing campaign.
        /// </summary>
        /// <param name="marketingCampaign"></param>
        /// <returns></returns>
        public static void UpdateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            Provider.UpdateMarketingCampaign(marketingCampaign);
        }

        /// <summary>
        /// Updates a promotion.
        /// </summary>
        /// <param name="promotion"></param>
        /// <returns></returns>
        public static void UpdatePromotion(Promotion promotion)
        {
            Provider.UpdatePromotion(promotion);
        }

        /// <summary>
        /// Updates the Promotion Goal.
        /// </summary>
        /// <param name="promotionGoal"></param>
        /// <returns></returns>
        public static void UpdatePromotionGoal(PromotionGoal promotionGoal)
        {
            Provider.UpdatePromotionGoal(promotionGoal);
        }

        /// <summary>
        /// Updates the Promotion Reward.
        /// </summary>
        /// <param name="promotionReward"></param>
        /// <returns></returns>
        public static void UpdatePromotionReward(PromotionReward promotionReward)
        {
            Provider.UpdatePromotionReward(promotionReward);
        }

		#endregion

		#region Delete

        /// <summary>
        /// Deletes a marketing campaign.
        /// </summary>
        /// <param name="marketingCampaign"></param>
        /// <returns></returns>
        public static void DeleteMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            Provider.DeleteMarketingCampaign(marketingCampaign);
        }

        /// <summary>
        /// Deletes a promotion.
        /// </summary>
        /// <param name="promotion"></param>
        /// <returns></returns>
        public static void DeletePromotion(Promotion promotion)
        {
            Provider.DeletePromotion(promotion);
        }

        /// <summary>
        /// Deletes a Promotion Goal.
        /// </summary>
        /// <param name="promotionGoal"></param>
        /// <returns></returns>
        public static void DeletePromotionGoal(PromotionGoal promotionGoal)
        {
            Provider.DeletePromotionGoal(promotionGoal);
        }

        /// <summary>
        /// Deletes a Promotion Reward.
        /// </summary>
        /// <param name="promotionReward"></param>
        /// <returns></returns>
        public static void DeletePromotionReward(PromotionReward promotionReward)
        {
            Provider.DeletePromotionReward(promotionReward);
        }

		#endregion

        #endregion

        #region Rewards

        /// <summary>
        /// Creates a promotion reward.
        /// </summary>
        /// <param name="promotionReward"></param>
        /// <returns>ID of newly added promotion reward.</returns>
        public static int CreateReward(PromotionReward promotionReward)
        {
            return Provider.CreateReward(promotionReward);
        }

        #endregion

                
    }
}
