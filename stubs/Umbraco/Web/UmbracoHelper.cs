// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: reading published content and media, and the
// IPublishedContent extensions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;

namespace Umbraco.Web
{
    public class UmbracoHelper
    {
        public UmbracoHelper(UmbracoContext umbracoContext)
        {
        }

        /// <summary>The published node with this id, or null (unknown, or in the recycle bin).</summary>
        public IPublishedContent TypedContent(int id)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var node = store.FindContent(id);
                return node == null || node.Trashed ? null : new PublishedContent(node);
            }
        }

        /// <summary>An id given as text; text that is not a whole number gives null.</summary>
        public IPublishedContent TypedContent(string id)
        {
            int value;
            return int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? TypedContent(value) : null;
        }

        public IPublishedContent TypedContent(object id)
        {
            if (id is int)
                return TypedContent((int)id);
            return id == null ? null : TypedContent(id.ToString());
        }

        /// <summary>The published top-level nodes, in order.</summary>
        public IEnumerable<IPublishedContent> TypedContentAtRoot()
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return store.PublishedChildren(-1).Select(n => (IPublishedContent)new PublishedContent(n)).ToList();
        }

        /// <summary>
        /// Published nodes whose document type alias or name equals the term (case ignored) or, with
        /// wildcards, starts with it. Exact matches come first, then the rest, each in content order.
        /// </summary>
        public IEnumerable<IPublishedContent> TypedSearch(string term, bool useWildCards = true)
        {
            if (string.IsNullOrWhiteSpace(term))
                return Enumerable.Empty<IPublishedContent>();
            Func<string, bool> exact = s => string.Equals(s, term, StringComparison.OrdinalIgnoreCase);
            Func<string, bool> wild = s => useWildCards && s != null && s.StartsWith(term, StringComparison.OrdinalIgnoreCase);

            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var published = store.Content.Where(n => !n.Trashed).ToList();
                return published.Where(n => exact(n.DocumentTypeAlias) || exact(n.Name))
                    .Concat(published.Where(n => !exact(n.DocumentTypeAlias) && !exact(n.Name) && (wild(n.DocumentTypeAlias) || wild(n.Name))))
                    .Select(n => (IPublishedContent)new PublishedContent(n))
                    .ToList();
            }
        }

        /// <summary>The media item with this id (its Url is the file's address), or null.</summary>
        public IPublishedContent TypedMedia(string id)
        {
            int value;
            if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return null;
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var node = store.Media.FirstOrDefault(n => n.Id == value);
                return node == null ? null : new PublishedContent(node, isMedia: true);
            }
        }
    }

    public static class PublishedContentExtensions
    {
        /// <summary>The property's stored value (case of the alias ignored), or null when the node has no such property.</summary>
        public static object GetPropertyValue(this IPublishedContent content, string alias)
        {
            var property = content.GetProperty(alias);
            return property == null ? null : property.Value;
        }

        public static bool HasProperty(this IPublishedContent content, string alias)
        {
            return content.GetProperty(alias) != null;
        }
    }
}
