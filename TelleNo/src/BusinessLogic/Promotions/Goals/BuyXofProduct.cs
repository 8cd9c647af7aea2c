namespace TelleNo.BusinessLogic.Promotions.Goals
{
    /// <summary>
    /// Achieved when the order's lines for ProductId have at least Quantity items together.
    /// </summary>
    public class BuyXofProduct : Models.PromotionGoal
    {
        private int _productId;
        private int _quantity;

        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>
        /// The product id.
        /// </value>
        public int ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        public int Quantity
        {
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
            // Zero ProductId or Quantity disables the goal.
            if (ProductId != 0 && Quantity != 0)
            {
                var quantity = 0;
                var requiredQuantity = Quantity;
                foreach (var line in order.OrderLines)
                {
                    if(line.ProductID == ProductId)
                    {
                        quantity += line.Quantity;
                    }
                }

                // With no matching line, quantity stays 0; e.g. Quantity 3 passes with a line of 4
                // or lines of 2 and 1, and fails with a line of 2.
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
            get { return "BuyXofProduct"; }
        }
    }
}
