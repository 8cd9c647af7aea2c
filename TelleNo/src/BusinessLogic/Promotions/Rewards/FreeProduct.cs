using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using TelleNo.Services.Catalogue;

namespace TelleNo.BusinessLogic.Promotions.Rewards
{
    /// <summary>
    /// Adds ProductID as a zero-price line of Quantity items, unless the order already has a line
    /// for that product.
    /// </summary>
    [Serializable]
    public class FreeProduct : Models.PromotionReward
    {
        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>
        /// The product id.
        /// </value>
        public int ProductID { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        public int Quantity { get; set; }
        /// <summary>
        /// Applies the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>Order</returns>
        public override Models.Order Apply(Models.Order order)
        {
            // ProductID 0 means no free product is configured.
            if (ProductID != 0)
            {
                //first check its not a line already in the order
                var freeProd = CatalogueService.GetProduct(ProductID);

                // Any existing line for the product, paid or free, blocks the addition, so
                // applying twice adds only one line.
                if(order.OrderLines.Where(p => p.ProductID == freeProd.ProductID).Count() == 0)
                {
                    var line = new Models.OrderLine();
                    line.ProductID = freeProd.ProductID;
                    line.ProductName = freeProd.Name;
                    line.ProductDescription = freeProd.Description;
                    // Audit fields are fixed to "Admin" and server local time, not taken from
                    // Attributes as in the discount rewards.
                    line.CreatedBy = "Admin";
                    line.CreatedOn = DateTime.Now;
                    line.ModifiedBy = "Admin";
                    line.ModifiedOn = DateTime.Now;
                    // A zero price makes the line free; Quantity is copied as is, so 0 gives a
                    // line with no items.
                    line.PricePaid = 0.00m;
                    line.Quantity = Quantity;
                    line.Sku = freeProd.Sku;
                    order.OrderLines.Add(line); 
                }
            }
            return order;
        }

        public override string RewardName
        {
            get { return "FreeProduct"; }
        }
    }
}
