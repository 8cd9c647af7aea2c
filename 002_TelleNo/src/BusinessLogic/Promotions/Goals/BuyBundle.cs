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
                var lines = new List<int>();

                foreach (var bundle in Bundle.Split(','))
                {
                    // int.Parse throws FormatException on an empty or non-numeric entry such as
                    // "3,,4", but allows spaces around a number.
                    lines.Add(int.Parse(bundle));    
                }

                foreach (var l in order.OrderLines)
                {
                    if (lines.Contains(Convert.ToInt32(l.ProductID)))
                    {
                        // Remove drops one occurrence per order line, so "5,5" with a single line
                        // of product 5 leaves one entry and the goal fails.
                        lines.Remove(Convert.ToInt32(l.ProductID));
                    }
                }
                // An empty list means every bundle entry was matched.
                found = lines.Count == 0;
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
