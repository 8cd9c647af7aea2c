// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the legacy published-content node, over the same content
// as UmbracoHelper.
using System;
using System.Collections.Generic;
using System.Linq;
using umbraco.interfaces;
using Umbraco.Core;

namespace umbraco.presentation.nodeFactory
{
    public class Node
    {
        private readonly NodeData _node;

        /// <summary>The published node with this id; for an unknown one, a node with Id 0, no properties and no children.</summary>
        public Node(int id)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var node = store.FindContent(id);
                _node = node != null && !node.Trashed ? node : new NodeData { Properties = ContentStore.PlainValues(null) };
            }
        }

        private Node(NodeData node)
        {
            _node = node;
        }

        public int Id { get { return _node.Id; } }
        public string Name { get { return _node.Name; } }
        public string NodeTypeAlias { get { return _node.DocumentTypeAlias; } }
        public DateTime CreateDate { get { return _node.CreateDate; } }
        public DateTime UpdateDate { get { return _node.UpdateDate; } }
        public string CreatorName { get { return _node.CreatorName; } }
        public string WriterName { get { return _node.WriterName; } }

        /// <summary>The published children, in order.</summary>
        public List<Node> Children
        {
            get
            {
                if (_node.Id == 0)
                    return new List<Node>();
                var store = ContentStore.Current;
                lock (store.Sync)
                    return store.PublishedChildren(_node.Id).Select(n => new Node(n)).ToList();
            }
        }

        /// <summary>The property with this alias (case ignored) with its value as text, or null.</summary>
        public IProperty GetProperty(string alias)
        {
            object value;
            return _node.Properties.TryGetValue(alias, out value) ? new NodeProperty(alias, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) : null;
        }

        private class NodeProperty : IProperty
        {
            public NodeProperty(string alias, string value)
            {
                Alias = alias;
                Value = value;
            }

            public string Alias { get; private set; }
            public string Value { get; private set; }
        }
    }
}
