using System;
using System.Linq;
using Umbraco.Core.Models;

namespace TelleNo.Umbraco.Resolvers
{
    /// <summary>
    /// Both overloads write to static fields before reading them back; the fields are per thread,
    /// so concurrent calls do not share state. The result is the child count compared with zero.
    /// </summary>
    public class hasChildrenResolver
    {
        [ThreadStatic] private static bool _hasChildren = false;
        [ThreadStatic] private static IPublishedContent _publishedContent;
        [ThreadStatic] private static IContent _content;

        public static bool hasChildren(IPublishedContent publishedContent)
        {
            _publishedContent = publishedContent;
            _hasChildren = false;

            // An item with no children returns false; a null argument throws here.
            if (_publishedContent.Children.Count() != 0)
                _hasChildren = true;
            
            return _hasChildren;
        }
        
        public static bool hasChildren(IContent content)
        {
            _content = content;
            _hasChildren = false;

            if (_content.Children().Count() != 0)
                _hasChildren = true;
            
            return _hasChildren;
        }
    }
}
