/*
 * Supplies the Orders section of the admin tree: a fixed root plus four leaf nodes, each pointing
 * at a landing route under elvavelCommerce/elvavelTools/landing. ParentId is stored through the
 * override, but neither GetRootNode nor GetChildNodes reads it, so the children are the same
 * whatever parent is set. The root's id comes from RootNodeKey.GetKey(1), while the Marketing tree
 * passes 2.
 */
using TelleNo.Umbraco.Admin.Interfaces;
using TelleNo.Umbraco.Admin.Models;
using System.Collections.Generic;

namespace TelleNo.Umbraco.Admin.UI
{
    /// <summary>
    /// Fixed Orders tree; nodes are hard-coded and do not read content.
    /// </summary>
    public class ElvavelOrderTree:ElvavelTreeController
    {
        /// <summary>
        /// Public backing property, so writing it directly has the same effect as setting ParentId.
        /// </summary>
        public int _ParentId { get; set; }

        /// <summary>
        /// Stores the value only; no method in this class reads it.
        /// </summary>
        public override int ParentId
        {
            get
            {
                return _ParentId;
            }
            set
            {
                _ParentId = value;
            }
        }
    
        public override ElvavelTreeNode GetRootNode()
        {
            // A new RootNodeKey is made on each call, and the argument 1 is what separates this
            // root's id from the Marketing root's.
            RootNodeKey rootNodeKey = new RootNodeKey();
            
            return new ElvavelTreeNode()
            {
                Id = rootNodeKey.GetKey(1),
                Name = "Orders",
                Icon = "icon-untitled",
                RoutePath = @"elvavelCommerce/elvavelTools/landing/orders",
                hasChildren = true
            };
        }

        public override List<ElvavelTreeNode> GetChildNodes()
        {
            // A new list is built on each call, so changing it does not affect later calls; every
            // child is a leaf with hasChildren false.
            return new List<ElvavelTreeNode>()
            {
                new ElvavelTreeNode()
                {
                    // Child ids start at 2 and are only unique within this tree; the Marketing
                    // tree reuses 2 and 3.
                    Id = 2,
                    Name = "Orders Awaiting Dispatch",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/orders-awaitingDispatch",
                    hasChildren = false,
                    Icon = "icon-record"
                },

                new ElvavelTreeNode()
                {
                    Id = 3,
                    Name = "Shipped Orders",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/orders-shippedOrders",
                    hasChildren = false,
                    Icon = "icon-record"
                },
                new ElvavelTreeNode()
                {
                    Id = 4,
                    Name = "Cancelled Orders",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/orders-cancelledOrders",
                    hasChildren = false,
                    Icon = "icon-record"
                },
                 new ElvavelTreeNode()
                {
                    Id = 5,
                    Name = "Print",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/orders-invoicePrintPage",
                    hasChildren = false,
                    Icon = "icon-record"
                }
            };
        }
    }
}
