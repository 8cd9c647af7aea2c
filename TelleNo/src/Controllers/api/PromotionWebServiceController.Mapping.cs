/*
 * Turns a dynamic object into a typed promotion goal or reward by reading its Type as a string and
 * passing it to the matching factory method; any other type returns the input itself, converted to
 * the return type at run time.
 */
using System;
using System.Web.Http;
using TelleNo.Models;

namespace TelleNo.Controllers.api
{
    public partial class PromotionWebServiceController : ApiController
    {
        private PromotionGoal MapPromotionGoal(dynamic obj)
        {
            string typeDescriptor = obj.Type.ToString();

            // Matching is exact and case-sensitive, so "couponcode" falls through to the default
            // case.
            switch (typeDescriptor)
            {
                case "CouponCode":
                    return CreateCouponCode(obj);
                case "SpendMoreThan":
                    return CreateSpendMoreThan(obj);
                default:
                    return obj;
            }
        }

        private PromotionReward MapPromotionReward(dynamic obj)
        {
            string typeDescriptor = obj.Type.ToString();

            switch (typeDescriptor)
            {
                case "PercentOffOrder":
                    return CreatePercentOffOrder(obj);
                case "FreeProduct":
                    return CreateFreeProduct(obj);
                default:
                    return obj;
            }
        }
    }
}
