/*
 * Holds a fixed list of integer keys and looks up the catalogues content when it is constructed.
 */
using TelleNo.Umbraco.Content;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web;

namespace TelleNo.Umbraco.Admin.UI
{
    //helper class to grab node keys for parent nodes
    internal class RootNodeKey
    {
        private UmbracoHelper _umbracoHelper;

        private IPublishedContent _elvavelCommerceContent;

        private List<int> _keys = new List<int>();

        public RootNodeKey()
        {
            //Umbraco Content Keys
            UmbracoContentKeys();
            // Keys are added after the content lookup, so once construction ends the list holds 1
            // and 2.
            BuildKeys();
        }

        private void UmbracoContentKeys()
        {
            _umbracoHelper = new UmbracoHelper(UmbracoContext.Current);
            _elvavelCommerceContent = _umbracoHelper.TypedSearch(elvavelCataloguesData.elvavelCataloguesContentTypeAlias, true).FirstOrDefault();
        }

        private void BuildKeys()
        {
            _keys.Add(1);
            _keys.Add(2);
        }

        /// <summary>
        /// Returns key when it is in the list, otherwise 0, the default for int from
        /// FirstOrDefault; for example GetKey(2) gives 2 and GetKey(5) gives 0.
        /// </summary>
        public int GetKey(int key)
        {
            return _keys.FirstOrDefault(k => k == key);
        }
    }
}
