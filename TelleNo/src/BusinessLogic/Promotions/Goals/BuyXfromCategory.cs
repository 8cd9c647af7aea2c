using TelleNo.Services.Catalogue;
using System;
using System.Linq;

namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when at least Quantity order lines belong to category CategoryId.
    /// </summary>
    public class BuyXfromCategory : Models.PromotionGoal
    {
        private int _categoryId;
        private int _quantity;

        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        /// <value>
        /// The category id.
        /// </value>
        public int CategoryId {
            get { return _categoryId; }
            set { _categoryId = value; }
        }
        public int Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        /// <summary>
        /// Determines whether [is achieved] [the specified order].
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public override bool IsAchieved(Models.Order order)
        {
            // Zero in either setting means unconfigured, and the goal then never matches.
            if (CategoryId != 0 && Quantity != 0)
            {
                var quantity = 0;
                var requiredQuantity = Quantity;
                var category = CatalogueService.GetCategory(CategoryId);

                foreach (var l in order.OrderLines)
                {
                    // One catalogue lookup per order line.
                    var parentCategories = CatalogueService.GetProductCategories(l.ProductID);
                    // Contains relies on the category type's Equals to match the instance from
                    // GetCategory.
                    if (parentCategories.Contains(category))
                    {
                        // Counts one per matching line; a line with 3 items still adds 1.
                        quantity++;
                    }
                }

                return quantity >= requiredQuantity;

            } else
                return false;
        }

        /// <summary>
        /// Gets the name of the goal.
        /// </summary>
        /// <value>
        /// The name of the goal.
        /// </value>
        public override string GoalName
        {
            get { return "BuyXfromCategory"; }
        }   
    }
}
