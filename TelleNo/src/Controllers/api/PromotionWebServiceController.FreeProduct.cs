using System;
using System.Net.Http;
using System.Web.Http;
using TelleNo.BusinessLogic;
using Newtonsoft.Json;
using TelleNo.BusinessLogic.Promotions.Rewards;

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        /// <summary>
        /// Required fields are read via ToString then parsed, so a missing or null required member
        /// throws, and non-numeric text throws FormatException. Nothing here catches either. Dates
        /// use Convert.ToDateTime, which follows the current thread culture, so "03/04/2015" can be
        /// March or April depending on server settings.
        /// </summary>
        private FreeProduct CreateFreeProduct(dynamic obj)
        {
            // Only the four creation and modification fields are optional; a null member leaves
            // that property null instead of throwing, except CreatedOn, which takes the time of
            // the call.
            return new FreeProduct
            {
                PromotionRewardID = int.Parse(obj.PromotionRewardID.ToString()),
                ProductID = int.Parse(obj.ProductID.ToString()),
                Quantity = int.Parse(obj.Quantity.ToString()),
                Name = obj.Name.ToString(),
                Description = obj.Description.ToString(),
                Starts = Convert.ToDateTime(obj.Starts.ToString()),
                Ends = Convert.ToDateTime(obj.Ends.ToString()),
                PromotionId = int.Parse(obj.PromotionId.ToString()),
                CreatedBy = obj.CreatedBy == null ? null : obj.CreatedBy.ToString(),
                CreatedOn = obj.CreatedOn == null ? DateTime.Now : Convert.ToDateTime(obj.CreatedOn.ToString()),
                ModifiedBy = obj.ModifiedBy == null ? null : obj.ModifiedBy.ToString(),
                ModifiedOn = obj.ModifiedOn == null ? null : Convert.ToDateTime(obj.ModifiedOn.ToString())
            };
        }
    }
}
