/*
 * Abstract tree source: set ParentId first, then GetRootNode returns the top node and
 * GetChildNodes returns that parent's children.
 */
using TelleNo.Umbraco.Admin.Models;
using System.Collections.Generic;

namespace TelleNo.Umbraco.Admin.Interfaces
{
    public abstract class ElvavelTreeController
    {
        public abstract int ParentId { get; set; }

        public abstract ElvavelTreeNode GetRootNode();

        public abstract List<ElvavelTreeNode> GetChildNodes();
    }
}
