// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: back-office trees. A tree controller carries [Tree] and
// [PluginController(area)] and is reached as umbraco/backoffice/{area}/{name}/GetNodes?id=... and
// .../GetMenu?id=...; the base asks the tree for its nodes or menu and raises TreeNodesRendering
// before returning nodes.
using System;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using Umbraco.Core.Events;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.WebApi;

namespace Umbraco.Web.Trees
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TreeAttribute : Attribute
    {
        public TreeAttribute(string appAlias, string alias, string title, string iconClosed = "icon-folder", string iconOpen = "icon-folder-open")
        {
            ApplicationAlias = appAlias;
            Alias = alias;
            Title = title;
            IconClosed = iconClosed;
            IconOpen = iconOpen;
        }

        /// <summary>The back-office section the tree is in.</summary>
        public string ApplicationAlias { get; private set; }
        public string Alias { get; private set; }
        public string Title { get; private set; }
        public string IconClosed { get; private set; }
        public string IconOpen { get; private set; }
    }

    public class TreeNodesRenderingEventArgs : EventArgs
    {
        public TreeNodesRenderingEventArgs(TreeNodeCollection nodes, FormDataCollection queryStrings)
        {
            Nodes = nodes;
            QueryStrings = queryStrings;
        }

        public TreeNodeCollection Nodes { get; private set; }
        public FormDataCollection QueryStrings { get; private set; }
    }

    public abstract class TreeControllerBase : UmbracoApiController
    {
        public static event TypedEventHandler<TreeControllerBase, TreeNodesRenderingEventArgs> TreeNodesRendering;

        private TreeAttribute Tree { get { return GetType().GetCustomAttribute<TreeAttribute>(); } }

        /// <summary>The alias from the controller's [Tree] attribute.</summary>
        public string TreeAlias { get { return Tree == null ? null : Tree.Alias; } }

        /// <summary>The section from the controller's [Tree] attribute.</summary>
        public string ApplicationAlias { get { return Tree == null ? null : Tree.ApplicationAlias; } }

        /// <summary>The children of node id ("-1" for the tree's root).</summary>
        protected abstract TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings);

        protected abstract MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings);

        /// <summary>The back office's request for a node's children; the query string is passed on to the tree.</summary>
        [HttpGet]
        public TreeNodeCollection GetNodes(string id)
        {
            var queryStrings = new FormDataCollection(Request.RequestUri);
            var nodes = GetTreeNodes(id, queryStrings) ?? new TreeNodeCollection();
            var rendering = TreeNodesRendering;
            if (rendering != null)
                rendering(this, new TreeNodesRenderingEventArgs(nodes, queryStrings));
            return nodes;
        }

        /// <summary>The back office's request for a node's menu.</summary>
        [HttpGet]
        public MenuItemCollection GetMenu(string id)
        {
            return GetMenuForNode(id, new FormDataCollection(Request.RequestUri)) ?? new MenuItemCollection();
        }
    }

    public abstract class TreeController : TreeControllerBase
    {
        /// <summary>A node that opens the default route, {section}/{tree}/edit/{id}.</summary>
        protected TreeNode CreateTreeNode(string id, string parentId, FormDataCollection queryStrings, string title, string icon, bool hasChildren)
        {
            return CreateTreeNode(id, parentId, queryStrings, title, icon, hasChildren, ApplicationAlias + "/" + TreeAlias + "/edit/" + id);
        }

        protected TreeNode CreateTreeNode(string id, string parentId, FormDataCollection queryStrings, string title, string icon, bool hasChildren, string routePath)
        {
            return new TreeNode
            {
                Id = id,
                ParentId = parentId,
                Name = title,
                Icon = icon,
                HasChildren = hasChildren,
                RoutePath = routePath,
                NodeType = TreeAlias
            };
        }
    }
}
