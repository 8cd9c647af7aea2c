/*
 * Hides nodes while back-office trees are rendered: in the "elvavelTools" tree it removes nodes
 * named "Print", and in the content tree it removes nodes whose name equals the catalogues content
 * name.
 */
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Trees;

namespace TelleNo.Umbraco.App_EventHandler.Events
{
    public class TreeEvent : ApplicationEventHandler
    {
        public TreeEvent()
        {
            TreeControllerBase.TreeNodesRendering += TreeControllerBase_TreeNodesRendering;
        }

        void TreeControllerBase_TreeNodesRendering(TreeControllerBase sender, TreeNodesRenderingEventArgs e)
        {
            // "elvavelTools" is the tree alias declared on elvavelTreeController.
            if (sender.TreeAlias == "elvavelTools")
            {
                // RemoveAll drops every node whose name matches exactly, not only the first one.
                e.Nodes.RemoveAll(t => t.Name == "Print");
            }

            if (sender.TreeAlias == "content")
            {
                // This keeps the catalogue content node out of the standard content tree.
                e.Nodes.RemoveAll(t => t.Name == Content.elvavelCataloguesData.elvavelCataloguesContentName);
            }
        }
    }
}
