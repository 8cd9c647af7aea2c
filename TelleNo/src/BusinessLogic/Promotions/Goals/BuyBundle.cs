using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when the order holds every product ID in the comma-separated Bundle list.
    /// </summary>
    [Serializable]
    public class BuyBundle : Models.PromotionGoal
    {
        private string _bundle;

        /// <summary>
        /// Gets or sets the bundle.
        /// </summary>
        /// <value>
        /// The bundle.
        /// </value>
        public string Bundle
        {
            get { return _bundle; }
            set { _bundle = value; }
        }

        /// <summary>
        /// Determines whether [is achieved] [the specified order].
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public override bool IsAchieved(Models.Order order)
        {
            var found = false;

            // A null or empty Bundle never matches.
            if (!string.IsNullOrEmpty(Bundle))
            {
                var bundleProductIds = new List<int>();

                foreach (var productId in Bundle.Split(','))
                {
                    // int.Parse throws FormatException on an empty or non-numeric entry such as
                    // "3,,4", but allows spaces around a number.
                    bundleProductIds.Add(int.Parse(productId));    
                }

                foreach (var l in order.OrderLines)
                {
                    if (bundleProductIds.Contains(l.ProductID))
                    {
                        // Remove drops one occurrence per order line, so "5,5" with a single line
                        // of product 5 leaves one entry and the goal fails.
                        bundleProductIds.Remove(l.ProductID);
                    }
                }
                // An empty list means every bundle entry was matched.
                found = bundleProductIds.Count == 0;
            }

            return found;
        }

        /// <summary>
        /// Gets the name of the goal.
        /// </summary>
        /// <value>
        /// The name of the goal.
        /// </value>
        public override string GoalName
        {
            get { return "BuyBundle"; }
        }
    }
}
