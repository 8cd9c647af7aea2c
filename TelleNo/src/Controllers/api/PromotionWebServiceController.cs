/*
 * Exposes Web API endpoints for marketing campaigns, promotions, goals and rewards, and each one
 * hands its work to a static PromotionService method and returns that method's result unchanged.
 * Campaign and promotion endpoints take typed parameters that Web API model binding fills from the
 * request. Goal and reward write endpoints take a raw JObject instead: it is written back to JSON
 * text, parsed again as dynamic, and passed to MapPromotionGoal or MapPromotionReward before the
 * service call. Deletes use POST and carry the whole object rather than an id.
 */
#region

using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using TelleNo.Models;
using TelleNo.Services.Promotion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        #region Marketing Campaign
        /// <summary>
        /// The int returned is whatever PromotionService.CreateMarketingCampaign yields, and the
        /// bound campaign is passed through with no null or validation check here.
        /// </summary>
        [HttpPost]
        public int CreateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            return PromotionService.CreateMarketingCampaign(marketingCampaign);
        }

        [HttpGet]
        public IEnumerable<MarketingCampaign> GetAllMarketingCampaigns()
        {
            return PromotionService.GetAllMarketingCampaigns();
        }

        /// <summary>
        /// Unlike GetAllMarketingCampaigns, this calls GetCurrentMarketingCampaigns, so the service
        /// decides which campaigns count as current.
        /// </summary>
        [HttpGet]
        public IEnumerable<MarketingCampaign> GetAllCurrentMarketingCampaigns()
        {
            return PromotionService.GetCurrentMarketingCampaigns();
        }

        [HttpGet]
        public MarketingCampaign GetMarketingCampaignById(int marketingCampaignId)
        {
            return PromotionService.GetMarketingCampaignById(marketingCampaignId);
        }

        [HttpPost]
        public void UpdateMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            PromotionService.UpdateMarketingCampaign(marketingCampaign);
        }

        /// <summary>
        /// Deletion is a POST carrying a full MarketingCampaign body, so callers must send
        /// something the binder can build one from, not just an id.
        /// </summary>
        [HttpPost]
        public void DeleteMarketingCampaign(MarketingCampaign marketingCampaign)
        {
            PromotionService.DeleteMarketingCampaign(marketingCampaign);
        }
        #endregion

        #region Promotions
        [HttpPost]
        public int CreatePromotion(Promotion promotion)
        {
            return PromotionService.CreatePromotion(promotion);
        }

        [HttpPost]
        public void UpdatePromotion(Promotion promotion)
        {
            PromotionService.UpdatePromotion(promotion);
        }

        [HttpPost]
        public void DeletePromotion(Promotion promotion)
        {
            PromotionService.DeletePromotion(promotion);
        }

        /// <summary>
        /// Filtering by campaign happens in the service, and the id from the query string is
        /// forwarded as given.
        /// </summary>
        [HttpGet]
        public IEnumerable<Promotion> GetAllPromotionsByMarketingCampaignId(int marketingCampaignId)
        {
            return PromotionService.GetAllPromotionsByMarketingCampaignId(marketingCampaignId);
        }
        #endregion

        #region Goals
        [HttpGet]
        public IEnumerable<PromotionGoal> GetAllGoals()
        {
            return PromotionService.GetAllGoals();
        }

        [HttpGet]
        public IEnumerable<PromotionGoal> GetAllGoalsByPromotionId(int promotionId)
        {
            return PromotionService.GetAllGoalsByPromotionId(promotionId);
        }

        [HttpGet]
        public PromotionGoal GetGoalById(int goalId)
        {
            return PromotionService.GetGoalById(goalId);
        }

        /// <summary>
        /// The JObject is turned into text and parsed again as dynamic, so the mapper reads fields
        /// by name at run time instead of relying on model binding to build a PromotionGoal.
        /// </summary>
        [HttpPost]
        public void UpdatePromotionGoal(JObject json)
        {
            var obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            // Because obj is dynamic, the call to MapPromotionGoal is bound at run time, and the
            // result is then assigned to a PromotionGoal variable.
            PromotionGoal promotionGoal = MapPromotionGoal(obj);

            PromotionService.UpdatePromotionGoal(promotionGoal);
        }
        
        [HttpPost]
        public void DeletePromotionGoal(JObject json)
        {
            var obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            PromotionGoal promotionGoal = MapPromotionGoal(obj);

            PromotionService.DeletePromotionGoal(promotionGoal);
        }

        /// <summary>
        /// Follows the same parse-and-map path as UpdatePromotionGoal, then returns the int that
        /// CreateGoal gives back.
        /// </summary>
        [HttpPost]
        public int CreateGoal(JObject json)
        {
            var obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            PromotionGoal goal = MapPromotionGoal(obj);
            return PromotionService.CreateGoal(goal);
        }
        #endregion

        #region Rewards
        /// <summary>
        /// Rewards use the same JObject-to-dynamic path as goals, going through MapPromotionReward.
        /// </summary>
        [HttpPost]
        public int CreateReward(JObject json)
        {
            var obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            PromotionReward reward = MapPromotionReward(obj);

            return PromotionService.CreateReward(reward);
        }

        [HttpGet]
        public IEnumerable<PromotionReward> GetAllRewardsByPromotionId(int promotionId)
        {
            return PromotionService.GetAllRewardsByPromotionId(promotionId);
        }

        [HttpGet]
        public PromotionReward GetRewardById(int rewardId)
        {
            return PromotionService.GetRewardById(rewardId);            
        }

        [HttpPost]
        public void UpdatePromotionReward(JObject json)
        {
            // Declared as dynamic here while the sibling methods use var, and both give a dynamic
            // obj because DeserializeObject<dynamic> returns dynamic.
            dynamic obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            PromotionReward reward = MapPromotionReward(obj);

            PromotionService.UpdatePromotionReward(reward);
        }

        /// <summary>
        /// Like the other deletes, the service receives a whole mapped reward rather than only its
        /// id.
        /// </summary>
        [HttpPost]
        public void DeletePromotionReward(JObject json)
        {
            var obj = JsonConvert.DeserializeObject<dynamic>(json.ToString());

            PromotionReward reward = MapPromotionReward(obj);

            PromotionService.DeletePromotionReward(reward);
        }
        #endregion
    }
}
