/*
 * Builds a CouponCode from a dynamically typed input object by turning each member into text and
 * parsing it.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using TelleNo.BusinessLogic.Promotions.Goals;

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        /// <summary>
        /// Required members are read without null checks, so a missing one throws at runtime.
        /// Non-numeric ids make Int32.Parse throw a FormatException.
        /// </summary>
        private CouponCode CreateCouponCode(dynamic obj)
        {
            var cc = new CouponCode();

            cc.PromotionGoalID  = Int32.Parse(obj.PromotionGoalID.ToString());
            cc.Code             = obj.Code.ToString();
            cc.Name             = obj.Name.ToString();
            cc.Description      = obj.Description.ToString();
            // Convert.ToDateTime parses the text using the current culture, so the same string can
            // give different dates on different servers.
            cc.Starts           = Convert.ToDateTime(obj.Starts.ToString());
            cc.Ends             = Convert.ToDateTime(obj.Ends.ToString());
            cc.PromotionId      = Int32.Parse(obj.PromotionId.ToString());
            cc.CreatedBy        = obj.CreatedBy == null ? null : obj.CreatedBy.ToString();
            // Optional audit fields stay null when absent; CreatedOn, which cannot be null, is then
            // the time of the call.
            cc.CreatedOn        = obj.CreatedOn == null ? DateTime.Now : Convert.ToDateTime(obj.CreatedOn.ToString());
            cc.ModifiedBy       = obj.ModifiedBy == null ? null : obj.ModifiedBy.ToString();
            // The property takes null, so an absent ModifiedOn stays null.
            cc.ModifiedOn       = obj.ModifiedOn == null ? null : Convert.ToDateTime(obj.ModifiedOn.ToString());

            return cc;
        }
    }
}
