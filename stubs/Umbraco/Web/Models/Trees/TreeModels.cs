// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: back-office tree nodes and node menus, as the tree
// actions GetNodes and GetMenu return them.
using System.Collections.Generic;
using System.Reflection;
using umbraco.interfaces;

namespace Umbraco.Web.Models.Trees
{
    public class TreeNode
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool HasChildren { get; set; }
        /// <summary>The back-office address the node opens.</summary>
        public string RoutePath { get; set; }
        /// <summary>The alias of the tree the node belongs to.</summary>
        public string NodeType { get; set; }
    }

    public class TreeNodeCollection : List<TreeNode>
    {
    }

    public class MenuItem
    {
        public string Alias { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
    }

    public class MenuItemList : List<MenuItem>
    {
        /// <summary>Adds the menu item for the action T (its static Instance), shown with this name.</summary>
        public MenuItem Add<T>(string name) where T : IAction
        {
            var action = (IAction)typeof(T).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            var item = new MenuItem { Alias = action.Alias, Name = name, Icon = action.Icon };
            Add(item);
            return item;
        }
    }

    public class MenuItemCollection
    {
        /// <summary>The alias of the action a click on the node runs.</summary>
        public string DefaultMenuAlias { get; set; }
        public MenuItemList Items { get; } = new MenuItemList();
    }
}
