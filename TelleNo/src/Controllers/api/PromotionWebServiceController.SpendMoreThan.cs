/*
 * Builds a SpendMoreThan promotion goal from a dynamic object, such as a parsed JSON body, by
 * parsing each member's string form into the matching property type; required members are read
 * without checks, so a missing or malformed one throws.
 */
using TelleNo.BusinessLogic.Promotions.Goals;
using System;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using System.Web.Http;
using System.Net.Http;

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        #region Helper Methods

        private SpendMoreThan CreateSpendMoreThan(dynamic obj)
        {
            SpendMoreThan spendMore = new SpendMoreThan();
            spendMore.PromotionGoalID = int.Parse((obj.PromotionGoalID).ToString());
            // decimal.Parse and Convert.ToDateTime below use the current culture, so "12.50"
            // becomes 12.5 only where the decimal separator is a period.
            spendMore.Amount = decimal.Parse((obj.Amount).ToString());
            spendMore.Name = (obj.Name).ToString();
            spendMore.Description = (obj.Description).ToString();
            spendMore.Starts = Convert.ToDateTime((obj.Starts).ToString());
            spendMore.Ends = Convert.ToDateTime((obj.Ends).ToString());
            spendMore.PromotionId = int.Parse((obj.PromotionId).ToString());
            // Audit fields stay null when absent instead of being parsed; CreatedOn, which cannot be
            // null, is then the time of the call.
            spendMore.CreatedBy = obj.CreatedBy == null ? null : (obj.CreatedBy).ToString();
            spendMore.CreatedOn = obj.CreatedOn == null ? DateTime.Now : Convert.ToDateTime((obj.CreatedOn).ToString());
            spendMore.ModifiedBy = obj.ModifiedBy == null ? null : (obj.ModifiedBy).ToString();
            spendMore.ModifiedOn = obj.ModifiedOn == null ? null : Convert.ToDateTime((obj.ModifiedOn).ToString());
            return spendMore;
        }

        #endregion
    }
}
