/*
 * Builds the back-office "Tools" tree from a small set of subtrees held in an integer-keyed
 * dictionary: a catalogue, an order and a promotion tree. Each call to GetTreeNodes or
 * GetMenuForNode builds that dictionary again. A request for id "-1" returns one root node per
 * subtree. An id that is a dictionary key returns that subtree's children. Any other id is treated
 * as a node inside the catalogue and returns the catalogue tree's children under that id. Ids are
 * created as integer strings and parsed back with int.Parse, so a non-numeric id throws
 * FormatException.
 */
using TelleNo.Umbraco.Admin.Interfaces;
using TelleNo.Umbraco.Admin.Models;
using TelleNo.Umbraco.Admin.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Formatting;
using Umbraco.Web;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using umbraco.BusinessLogic.Actions;

using Umbraco.Core;

namespace TelleNo.Umbraco.Controllers.Trees
{
    /// <summary>
    /// Tree "elvavelTools" in section "elvavelCommerce". TreeEvent removes this tree's "Print" node by
    /// matching the alias.
    /// </summary>
    [PluginController("elvavelCommerceApplication"), global::Umbraco.Web.Trees.Tree("elvavelCommerce", "elvavelTools", "Tools", "icon-doc", "icon-folder-open")]
    public class elvavelTreeController : TreeController
    {
        /// <summary>
        /// Static, so it is created once at type initialization from whatever UmbracoContext is
        /// current at that moment.
        /// </summary>
        private static UmbracoHelper _umbracoHelper = new UmbracoHelper(UmbracoContext.Current);

        /* Creates a list of current trees */
        private Dictionary<int, ElvavelTreeController> GetElvavelTrees()
        {
            Dictionary<int, ElvavelTreeController> trees = new Dictionary<int, ElvavelTreeController>();
            // Key 0 is fixed for the catalogue, and the other keys come from RootNodeKey.
            // Dictionary.Add throws ArgumentException if GetKey returns a key that is already
            // present.
            RootNodeKey rootKey = new RootNodeKey();

            trees.Add(0, new ElvavelCatalogueTree());
            trees.Add(rootKey.GetKey(1), new ElvavelOrderTree());
            trees.Add(rootKey.GetKey(2), new ElvavelPromotionTree());
    
            return trees;
        }

        /* Maps the root tree */
       private TreeNode MapToRootTreeNode(ElvavelTreeNode node, string parentId, FormDataCollection queryStrings) {
            // When RoutePath is null, the overload that takes no route path is used.
            return (node.RoutePath != null) ? CreateTreeNode(node.Id.ToString(), parentId, queryStrings, node.Name, node.Icon, node.hasChildren, node.RoutePath) : CreateTreeNode(node.Id.ToString(), parentId, queryStrings, node.Name, node.Icon, node.hasChildren);

        }

        /* Maps the sub tree */
        private TreeNodeCollection MapToChildTreeNodeCollection(List<ElvavelTreeNode> collection,string parentId, FormDataCollection queryStrings)
        {
            var treeNodes = new TreeNodeCollection();

            foreach (ElvavelTreeNode node in collection)
            {
                // Unlike the root mapping, RoutePath is passed here even when it is null.
                treeNodes.Add(CreateTreeNode(node.Id.ToString(), parentId, queryStrings, node.Name, node.Icon, node.hasChildren, node.RoutePath));
            }

            return treeNodes;
        }

          /* Maps the central Umbraco catalogue tree */
        private TreeNodeCollection MapToChildUmbracoTreeNodeCollection(List<ElvavelTreeNode> collection, string parentId, FormDataCollection queryStrings)
        {
            var treeNodes = new TreeNodeCollection();
            
            foreach (ElvavelTreeNode node in collection)
            {
                // No route path is passed, so every catalogue node is created through the overload
                // without one.
                treeNodes.Add(CreateTreeNode(node.Id.ToString(), parentId, queryStrings, node.Name, node.Icon, node.hasChildren));
            }

            return treeNodes;
        }

        /// <summary>
        /// FirstOrDefault over the dictionary returns a default pair with a null Value when no key
        /// matches. Such ids get the full menu, while subtree roots fall through and get an empty
        /// one.
        /// </summary>
        protected override MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings)
        {
            var menu = new MenuItemCollection();

            //Leaves out the context menu for elrevio root trees
            if (GetElvavelTrees().FirstOrDefault(d => d.Key == int.Parse(id)).Value == null)
            {
                //Renders the title bar and the following context menu

                menu.DefaultMenuAlias = ActionNew.Instance.Alias;
                // Each of these assignments replaces the previous one, so DefaultMenuAlias ends as
                // the copy action's alias.
                menu.DefaultMenuAlias = ActionDelete.Instance.Alias;
                menu.DefaultMenuAlias = ActionMove.Instance.Alias;
                menu.DefaultMenuAlias = ActionCopy.Instance.Alias;

                // The menu items appear in the order they are added here: Create, Delete, Move,
                // Copy.
                menu.Items.Add<ActionNew>("Create");
                menu.Items.Add<ActionDelete>("Delete");
                menu.Items.Add<ActionMove>("Move");
                menu.Items.Add<ActionCopy>("Copy");
            }
             // For a subtree root key the menu is returned with no items.
             return menu;
        }
         
        /// <summary>
        /// The id chooses the branch: "-1" lists the subtree roots, a dictionary key lists that
        /// subtree's children, and any other integer lists catalogue children under that id.
        /// </summary>
        protected override TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings)
        {
            var treeNodes = new TreeNodeCollection();

            //Gets all root elrevio trees
            var elvavelTrees = GetElvavelTrees();

            //Creates all elrevio root trees
            if (id == (-1).ToInvariantString())
            {
                
                if (elvavelTrees != null && elvavelTrees.Count() != 0)
                {
                    // Each root node is created with -1 as its parent, the id the request came in
                    // with.
                    foreach (var tree in elvavelTrees)
                    {
                        //Sets parent id - Number set as above elrevio catalogue
                        tree.Value.ParentId = int.Parse(id);
                        //Adds the root tree node
                        treeNodes.Add(MapToRootTreeNode(tree.Value.GetRootNode(), tree.Value.ParentId.ToString(), queryStrings));
                    }
                }

            }
            else
            {
       
                // If id is not a key, the result is the default pair with a null Value, which
                // sends control to the catalogue branch.
                KeyValuePair<int, ElvavelTreeController> currentElvavelTree= elvavelTrees.FirstOrDefault(d => d.Key == int.Parse(id));

                if (currentElvavelTree.Value != null)
                {
                    var tree = currentElvavelTree.Value;
                    
                    //Renders all elrevio initialization tree
                    var treeCollection = MapToChildTreeNodeCollection(tree.GetChildNodes(), tree.ParentId.ToString(), queryStrings);

                    foreach (TreeNode treeNode in treeCollection)
                    {
                        treeNodes.Add(treeNode);
                    }
                }
                else
                {

                    // A fresh catalogue tree is created here whose ParentId is the requested id,
                    // so the nodes it returns are created with that id as their parent.
                    var catalogueTree = new ElvavelCatalogueTree();

                    if (catalogueTree != null)
                    {  
                        //Central catalogue for elrevio trees
                        catalogueTree.ParentId = int.Parse(id);

                        //Renders any umbraco catalogue for elrevio
                        var elvavelChildTree = MapToChildUmbracoTreeNodeCollection(catalogueTree.GetChildNodes(), catalogueTree.ParentId.ToString(), queryStrings);

                        // An empty child collection adds nothing, and the response then holds no
                        // nodes.
                        if (elvavelChildTree != null && elvavelChildTree.Count != 0)
                        {
                            foreach (TreeNode elvavelChildTreeNode in elvavelChildTree)
                            {
                                treeNodes.Add(elvavelChildTreeNode);
                            }

                        }
                    }

                }

            }

            return treeNodes;
        }          
      }
     
}
