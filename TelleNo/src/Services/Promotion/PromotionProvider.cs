using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web;
using belvoVel.Services;

namespace TelleNo.Services.Promotion
{
	using TelleNo.Models;

	/// <summary>
	/// Collection of PromotionProviders.
	/// </summary>
	public class PromotionProviderCollection : ProviderCollection
	{

	}

	/// <summary>
	/// Summary description for PromotionProvider
	/// </summary>
	public abstract class PromotionProvider : ProviderBase
	{	
		/// <summary>
		/// Protected, so only derived providers can construct an instance, and it does no setup of
		/// its own. A provider's name and settings reach it through ProviderBase.Initialize
		/// instead. Initialize throws if it is called a second time on the same instance, and
		/// ProviderBase.Name stays null until it has run. Every member below is abstract, so a
		/// concrete provider must implement all of them, including both ApplyRewards overloads. The
		/// Create methods return the new record's id as an int. ProviderArguments carries the extra
		/// event information that the second ApplyRewards overload receives.
		/// </summary>
		protected PromotionProvider()
		{

		}

		#region Properties

		/// <summary>
		/// Returns true if this provider installation is enabled and active.
		/// </summary>
		public abstract bool IsActive { get; }

		#endregion Properties

		#region Rewards

		/// <summary>
		/// Takes the provided order and applies all relevant promotion rewards.
		/// </summary>
		/// <param name="order">The order to retrieve rewards for.</param>
		/// <returns></returns>
		public abstract Order ApplyRewards(Order order);

		/// <summary>
		/// Takes the provided order and applies all relevant promotion rewards, including those where the arguments are specified.
		/// </summary>
		/// <param name="order">The order to retrieve rewards for.</param>
		/// <param name="arguments">The sender.  Used when an event handler is passed additional information.</param>
		/// <returns></returns>
		public abstract Order ApplyRewards(Order order, ProviderArguments arguments);

		#endregion

		#region Marketing Campaigns

		/// <summary>
		/// Gets all the marketing campaigns for the specified website.
		/// </summary>
		/// <returns>A collection of marketing campaigns.</returns>
		public abstract IEnumerable<MarketingCampaign> GetAllMarketingCampaigns();

		/// <summary>
		/// Gets the current marketing campaigns for the specified website from the current session.
		/// </summary>
		/// <returns>A collection of the current marketing campaigns.</returns>
		public abstract IEnumerable<MarketingCampaign> GetCurrentMarketingCampaigns();

		/// <summary>
		/// Creates a marketing campaign.
		/// </summary>
		/// <param name="marketingCampaign">The marketing campaign to add to the database.</param>
		/// <returns>The id of the created marketing campaign.</returns>
		public abstract int CreateMarketingCampaign(MarketingCampaign marketingCampaign);

		/// <summary>
		/// Gets a marketing campaign based on a given name.
		/// </summary>
		/// <param name="name">The name of the marketing campaign.</param>
		/// <returns>Marketing campaign.</returns>
		public abstract MarketingCampaign GetMarketingCampaignByName(string name);

		/// <summary>
		/// Gets a marketing campaign based on a given id.
		/// </summary>
		/// <param name="marketingCampaignId">The id of the marketing campaign.</param>
		/// <returns>Marketing campaign.</returns>
		public abstract MarketingCampaign GetMarketingCampaignById(int marketingCampaignId);

		/// <summary>
		/// Updates a marketing campaign based on a given name.
		/// </summary>
		/// <param name="marketingCampaign">The marketing campaign.</param>
		public abstract void UpdateMarketingCampaign(MarketingCampaign marketingCampaign);

		/// <summary>
		/// Deletes a marketing campaign.
		/// </summary>
		/// <param name="marketingCampaign">marketing campaign to delete.</param>
		public abstract void DeleteMarketingCampaign(MarketingCampaign marketingCampaign);

		#endregion Marketing Campaigns

		#region Promotions

		/// <summary>
		/// Creates a promotion.
		/// </summary>
		/// <param name="promotion">The new promotion to add to the database.</param>
		/// <returns>The id of the newly created promotion.</returns>
		public abstract int CreatePromotion(Promotion promotion);

		/// <summary>
		/// Gets all the promotions for the specified website.
		/// </summary>
		/// <returns>A collection of promotions.</returns>
		public abstract IEnumerable<Promotion> GetAllPromotions();

		/// <summary>
		/// Gets all current promotions for the specified website based on marking campaign.
		/// </summary>
		/// <param name="marketingCampaignId">The id of the marketing campaign.</param>
		/// <returns>A collection of current promotions.</returns>
		public abstract IEnumerable<Promotion> GetAllPromotionsByMarketingCampaignId(int marketingCampaignId);

		/// <summary>
		/// Gets a promotion based on a given id.
		/// </summary>
		/// <param name="promotionId">The id of the promotion.</param>
		/// <returns>Promotion.</returns>
		public abstract Promotion GetPromotionById(int promotionId);

		/// <summary>
		/// Updates a promotion based on a given id.
		/// </summary>
		/// <param name="promotion">The promotion.</param>
		public abstract void UpdatePromotion(Promotion promotion);

		/// <summary>
		/// Deletes a promotion.
		/// </summary>
		/// <param name="promotion">promotion to delete.</param>
		public abstract void DeletePromotion(Promotion promotion);

		#endregion Promotions

		#region Promotion Goal

		/// <summary>
		/// Gets all the goals for the specified website.
		/// </summary>
		/// <returns>A collection of goals.</returns>
		public abstract IEnumerable<PromotionGoal> GetAllGoals();

		/// <summary>
		/// Gets the goals based on a promotion id.
		/// </summary>
		/// <param name="promotionId">id of the promotion.</param>
		/// <returns>A collection of goals.</returns>
		public abstract IEnumerable<PromotionGoal> GetAllGoalsByPromotionId(int promotionId);

		/// <summary>
		/// Gets the goal based on an id.
		/// </summary>
		/// <param name="goalId">id of the goal.</param>
		/// <returns>Goal.</returns>
		public abstract PromotionGoal GetGoalById(int goalId);

		/// <summary>
		/// Updates a promotion goal.
		/// </summary>
		/// <param name="goal">promotion goal used to update.</param>
		public abstract void UpdatePromotionGoal(PromotionGoal goal);

		/// <summary>
		/// Deletes a promotion goal.
		/// </summary>
		/// <param name="goal">promotion goal to be deleted.</param>
		public abstract void DeletePromotionGoal(PromotionGoal goal);

		/// <summary>
		/// Creates a goal.
		/// </summary>
		/// <param name="goal">goal to be added.</param>
		/// <returns>ID of newly added goal.</returns>
		public abstract int CreateGoal(PromotionGoal goal);

		#endregion Promotion Goal
		
		#region Promotion Reward

		/// <summary>
		/// Creates a reward.
		/// </summary>
		/// <param name="reward">reward to be added.</param>
		/// <returns>ID of newly added reward.</returns>
		public abstract int CreateReward(PromotionReward reward);
				
		/// <summary>
		/// Gets all the rewards for the specified website.
		/// </summary>
		/// <returns>A collection of rewards.</returns>
		public abstract IEnumerable<PromotionReward> GetAllRewards();

		/// <summary>
		/// Gets the rewards based on a promotion id.
		/// </summary>
		/// <param name="promotionId">id of the promotion.</param>
		/// <returns>A collection of rewards.</returns>
		public abstract IEnumerable<PromotionReward> GetAllRewardsByPromotionId(int promotionId);

		/// <summary>
		/// Gets the reward based on an id.
		/// </summary>
		/// <param name="rewardId">id of the reward.</param>
		/// <returns>Reward.</returns>
		public abstract PromotionReward GetRewardById(int rewardId);

		/// <summary>
		/// Updates a promotion reward.
		/// </summary>
		/// <param name="reward">promotion reward used to update.</param>
		public abstract void UpdatePromotionReward(PromotionReward reward);

		/// <summary>
		/// Deletes a promotion reward.
		/// </summary>
		/// <param name="reward">promotion reward to be deleted.</param>
		public abstract void DeletePromotionReward(PromotionReward reward);

		#endregion Promotion Reward

		#region Coupons

		/// <summary>
		/// Gets all the coupons for the specified website.
		/// </summary>
		/// <returns>A collection of coupons.</returns>
		public abstract IEnumerable<Coupon> GetAllCoupons();

		/// <summary>
		/// Gets all the coupons for the specified website based on a promotion id.
		/// </summary>
		/// <param name="promotionId">The id of the promotion.</param>
		/// <returns>A collection of coupons.</returns>
		public abstract IEnumerable<Coupon> GetAllCouponsByPromotionId(int promotionId);

		#endregion Coupons
	}
}
