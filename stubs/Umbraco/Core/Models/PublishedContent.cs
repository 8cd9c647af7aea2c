// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: published content and media as pages read them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Umbraco.Core.Models
{
    public interface IPublishedContent
    {
        int Id { get; }
        string Name { get; }
        string DocumentTypeAlias { get; }
        string Url { get; }
        IEnumerable<IPublishedContent> Children { get; }
        ICollection<IPublishedProperty> Properties { get; }
        /// <summary>The property with this alias (case ignored), or null.</summary>
        IPublishedProperty GetProperty(string alias);
        DateTime CreateDate { get; }
        DateTime UpdateDate { get; }
        string CreatorName { get; }
        string WriterName { get; }
    }

    public interface IPublishedProperty
    {
        string PropertyTypeAlias { get; }
        object Value { get; }
    }

    internal class PublishedProperty : IPublishedProperty
    {
        public PublishedProperty(string alias, object value)
        {
            PropertyTypeAlias = alias;
            Value = value;
        }

        public string PropertyTypeAlias { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>A read-only view of a stored node; it shows the node's state at the time of each read.</summary>
    internal class PublishedContent : IPublishedContent
    {
        private readonly NodeData _node;
        private readonly bool _isMedia;

        public PublishedContent(NodeData node, bool isMedia = false)
        {
            _node = node;
            _isMedia = isMedia;
        }

        public static IPublishedContent For(NodeData node)
        {
            return node == null ? null : new PublishedContent(node);
        }

        public int Id { get { return _node.Id; } }
        public string Name { get { return _node.Name; } }
        public string DocumentTypeAlias { get { return _node.DocumentTypeAlias; } }
        public DateTime CreateDate { get { return _node.CreateDate; } }
        public DateTime UpdateDate { get { return _node.UpdateDate; } }
        public string CreatorName { get { return _node.CreatorName; } }
        public string WriterName { get { return _node.WriterName; } }

        /// <summary>Media: the file's address. Content: the names of the node and its ancestors, e.g. /catalogues/main-catalogue/t-shirt/.</summary>
        public string Url
        {
            get
            {
                if (_isMedia)
                    return _node.Url;
                var store = ContentStore.Current;
                var segments = new List<string>();
                lock (store.Sync)
                {
                    // Each ancestor up to the root adds a segment in this stub, whereas Umbraco's
                    // default settings leave the top-level node out of the path.
                    for (var n = _node; n != null; n = n.ParentId == -1 ? null : store.FindContent(n.ParentId))
                        segments.Insert(0, Regex.Replace((n.Name ?? "").ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-'));
                }
                return "/" + string.Join("/", segments) + "/";
            }
        }

        public IEnumerable<IPublishedContent> Children
        {
            get
            {
                // Media never has children in this stub, unlike Umbraco, where media folders list
                // their child items.
                if (_isMedia)
                    return Enumerable.Empty<IPublishedContent>();
                var store = ContentStore.Current;
                lock (store.Sync)
                    return store.PublishedChildren(_node.Id).Select(n => (IPublishedContent)new PublishedContent(n)).ToList();
            }
        }

        public ICollection<IPublishedProperty> Properties
        {
            get { return _node.Properties.Select(kv => (IPublishedProperty)new PublishedProperty(kv.Key, kv.Value)).ToList(); }
        }

        public IPublishedProperty GetProperty(string alias)
        {
            object value;
            var properties = _node.Properties;
            return alias != null && properties.TryGetValue(alias, out value) ? new PublishedProperty(alias, value) : null;
        }
    }
}
