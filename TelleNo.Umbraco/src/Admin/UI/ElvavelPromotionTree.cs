/*
 * Supplies the Marketing section of the admin tree: a fixed root plus two leaf nodes for active
 * and expired campaigns, each routed under elvavelCommerce/elvavelTools/landing with a promotion-
 * prefix. As in the Orders tree, ParentId is stored but not used, and the root id comes from
 * RootNodeKey, here with argument 2.
 */
using TelleNo.Umbraco.Admin.Interfaces;
using TelleNo.Umbraco.Admin.Models;
using System.Collections.Generic;
using Umbraco.Core;
using Umbraco.Web;

namespace TelleNo.Umbraco.Admin.UI
{
    /// <summary>
    /// Fixed Marketing tree; nodes are hard-coded and do not read content.
    /// </summary>
    public class ElvavelPromotionTree : ElvavelTreeController
    {
        public int _ParentId { get; set; }

        /// <summary>
        /// Stores the value only; neither method here reads it.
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
            // The argument 2 keeps this root's id apart from the Orders root, which asks for key
            // 1.
            RootNodeKey rootNodeKey = new RootNodeKey();

            return new ElvavelTreeNode()
            {
                Id = rootNodeKey.GetKey(2),
                Name = "Marketing",
                Icon = "icon-slideshow",
                RoutePath = @"elvavelCommerce/elvavelTools/landing/promotion",
                hasChildren = true
            };
        }

        public override List<ElvavelTreeNode> GetChildNodes()
        {
            // Rebuilt on every call; both entries are leaves, and the root sets hasChildren true
            // to match them.
            return new List<ElvavelTreeNode>()
            {
                new ElvavelTreeNode()
                {
                    // These ids overlap with the Orders children, so ids alone do not tell the
                    // trees apart.
                    Id = 2,
                    Name = "Active Campaigns",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/promotion-activeCampaigns",
                    hasChildren = false,
                    Icon = "icon-record"
                },

                new ElvavelTreeNode()
                {
                    Id = 3,
                    Name = "Expired Campaigns",
                    RoutePath = @"elvavelCommerce/elvavelTools/landing/promotion-expiredCampaigns",
                    hasChildren = false,
                    Icon = "icon-record"
                },

            };
        }
    }
}
