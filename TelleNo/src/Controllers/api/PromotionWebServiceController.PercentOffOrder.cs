using System;
using System.Web.Http;
using TelleNo.BusinessLogic.Promotions.Rewards;

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        #region Helper Methods

        /// <summary>
        /// Converts a dynamic object to a PercentOffOrder promotion reward
        /// </summary>
        /// <param name="obj">A dynamic object that contains a PercentOffOrder promotion</param>
        /// <returns>A PercentOffOrder promotion reward</returns>
        private PercentOffOrder CreatePercentOffOrder(dynamic obj)
        {
            // Every value is read through ToString() and re-parsed, so a JSON number or string
            // both work. Parsing uses the server's current culture, so decimal and date formats
            // follow its locale. Required fields throw when missing or malformed; only the four
            // audit fields may be missing (CreatedOn then takes the time of the call, the others
            // stay null). Starts and Ends are always set, never null.
            return new PercentOffOrder()
            {
                PromotionRewardID = int.Parse(obj.PromotionRewardID.ToString()),
                DiscountPercent = decimal.Parse(obj.DiscountPercent.ToString()),
                Name = obj.Name.ToString(),
                Description = obj.Description.ToString(),
                Starts = (DateTime?)System.Convert.ToDateTime(obj.Starts.ToString()),
                Ends = (DateTime?)System.Convert.ToDateTime(obj.Ends.ToString()),
                PromotionId = int.Parse(obj.PromotionId.ToString()),
                CreatedBy = obj.CreatedBy != null ? obj.CreatedBy.ToString() : null,
                CreatedOn = obj.CreatedOn != null ? System.Convert.ToDateTime(obj.CreatedOn.ToString()) : DateTime.Now,
                ModifiedBy = obj.ModifiedBy != null ? obj.ModifiedBy.ToString() : null,
                ModifiedOn = obj.ModifiedOn != null ? (DateTime?)System.Convert.ToDateTime(obj.ModifiedOn.ToString()) : null
            };
        }
        #endregion
    }
}
