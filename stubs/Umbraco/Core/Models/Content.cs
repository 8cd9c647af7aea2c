// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: editable content as ContentService hands it out. Each
// IContent is a copy: changes reach the store only through ContentService.SaveAndPublishWithStatus.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Umbraco.Core.Models.EntityBase;
using Umbraco.Core.Services;

namespace Umbraco.Core.Models
{
    public interface IContent : IEntity
    {
        string Name { get; set; }
        int ParentId { get; set; }
        string ContentTypeAlias { get; }
        bool Trashed { get; }
        PropertyCollection Properties { get; }
        bool HasProperty(string propertyTypeAlias);
        object GetValue(string propertyTypeAlias);
        void SetValue(string propertyTypeAlias, object value);
    }

    public class Property
    {
        internal Property(string alias, object value)
        {
            Alias = alias;
            Value = value;
        }

        public string Alias { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>The node's properties, by position or by alias (case ignored).</summary>
    public class PropertyCollection : KeyedCollection<string, Property>
    {
        internal PropertyCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(Property item)
        {
            return item.Alias;
        }
    }

    public class Content : IContent
    {
        internal Content(string name, int parentId, string contentTypeAlias)
        {
            Name = name;
            ParentId = parentId;
            ContentTypeAlias = contentTypeAlias;
            Properties = new PropertyCollection();
        }

        internal static Content FromNode(NodeData node)
        {
            var content = new Content(node.Name, node.ParentId, node.DocumentTypeAlias) { Id = node.Id, Trashed = node.Trashed };
            foreach (var kv in node.Properties)
                content.Properties.Add(new Property(kv.Key, kv.Value));
            return content;
        }

        /// <summary>0 until the content is first saved.</summary>
        public int Id { get; internal set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string ContentTypeAlias { get; private set; }
        public bool Trashed { get; internal set; }
        public PropertyCollection Properties { get; private set; }

        public bool HasProperty(string propertyTypeAlias)
        {
            return Properties.Contains(propertyTypeAlias);
        }

        public object GetValue(string propertyTypeAlias)
        {
            return HasProperty(propertyTypeAlias) ? Properties[propertyTypeAlias].Value : null;
        }

        /// <summary>Sets the property, adding it when the node has none of that alias.</summary>
        public void SetValue(string propertyTypeAlias, object value)
        {
            if (HasProperty(propertyTypeAlias))
                Properties[propertyTypeAlias].Value = value;
            else
                Properties.Add(new Property(propertyTypeAlias, value));
        }
    }

    public static class ContentExtensions
    {
        /// <summary>The content's children (in the recycle bin or not), as copies.</summary>
        public static IEnumerable<IContent> Children(this IContent content)
        {
            return ApplicationContext.Current.Services.ContentService.GetChildren(content.Id);
        }
    }
}
