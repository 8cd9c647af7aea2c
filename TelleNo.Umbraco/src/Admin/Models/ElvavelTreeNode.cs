/*
 * Plain data holder for one admin tree node, with an id, display name, icon class string, route
 * path and a flag saying whether the node can be expanded.
 */
namespace TelleNo.Umbraco.Admin.Models
{
    public class ElvavelTreeNode
    {
        private int _Id;

        public int Id 
        { 
            get { return _Id; }
            set { _Id = value; }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Icon;

        public string Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        private string _RoutePath;

        public string RoutePath
        {
            get { return _RoutePath; }
            set { _RoutePath = value; }
        }

        /// <summary>
        /// ElvavelCatalogueTree sets this true for catalogue and product nodes and false for
        /// variant leaves.
        /// </summary>
        private bool _hasChildren;

        public bool hasChildren
        {
            get { return _hasChildren; }
            set { _hasChildren = value; }
        }
    }
}
