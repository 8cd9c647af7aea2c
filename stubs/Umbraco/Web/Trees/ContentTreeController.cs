// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the back office's content tree, so that what a
// TreeNodesRendering handler hides from it can be seen:
// GET umbraco/backoffice/UmbracoTrees/ContentTree/GetNodes?id=-1 lists the top-level content.
using System.Globalization;
using System.Linq;
using System.Net.Http.Formatting;
using Umbraco.Core;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;

namespace Umbraco.Web.Trees
{
    [PluginController("UmbracoTrees"), Tree("content", "content", "Content", "icon-folder", "icon-folder-open")]
    public class ContentTreeController : TreeController
    {
        /// <summary>The published children of the node (-1: the top level).</summary>
        protected override TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings)
        {
            var nodes = new TreeNodeCollection();
            int parentId;
            if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out parentId))
                return nodes;

            var store = ContentStore.Current;
            lock (store.Sync)
            {
                foreach (var node in store.PublishedChildren(parentId))
                    nodes.Add(CreateTreeNode(node.Id.ToString(CultureInfo.InvariantCulture), id, queryStrings, node.Name,
                        "icon-document", store.PublishedChildren(node.Id).Any()));
            }
            return nodes;
        }

        /// <summary>The stand-in offers no content menu.</summary>
        protected override MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings)
        {
            return new MenuItemCollection();
        }
    }
}
