// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the stand-in's own store. Umbraco keeps content, media,
// document types, relations and members in its database; the stand-in keeps them in memory, loaded once
// from site/App_Data/umbraco-content.json. Changes made while the site runs stay in memory and are not
// written back, so every start begins from the data file as shipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core.Exceptions;
using Umbraco.Core.Models;

namespace Umbraco.Core
{
    /// <summary>A content or media node as the data file and the store hold it.</summary>
    internal class NodeData
    {
        public int Id;
        public int ParentId = -1;
        public string Name;
        public string DocumentTypeAlias;
        public DateTime CreateDate;
        public DateTime UpdateDate;
        public string CreatorName;
        public string WriterName;
        // Media only: the address of the file.
        public string Url;
        public bool Trashed;
        public Dictionary<string, object> Properties;
    }

    internal class MemberData
    {
        public int Id;
        // The member's unique key, which Umbraco's membership provider also takes as a user's key.
        public Guid Key;
        public string Username;
        public string Email;
        public string Name;
        // The data file gives a password in clear; the store keeps only its hash.
        public string Password;
        public string PasswordHash;
        public DateTime CreateDate;
        public List<string> Roles;
        public Dictionary<string, object> Properties;
    }

    internal class ContentTypeData { public int Id; public string Alias; public string Name; public int ParentId = -1; }

    internal class RelationTypeData { public int Id; public string Alias; public string Name; public Guid ParentObjectType; public Guid ChildObjectType; }

    internal class RelationData { public int Id; public int ParentId; public int ChildId; public string RelationTypeAlias; public string Comment; }

    /// <summary>The data file: one JSON object with these lists (any may be left out).</summary>
    internal class StoreFile
    {
        public List<ContentTypeData> ContentTypes;
        public List<NodeData> Content;
        public List<NodeData> Media;
        public List<RelationTypeData> RelationTypes;
        public List<RelationData> Relations;
        public List<MemberData> Members;
    }

    internal sealed class ContentStore
    {
        public const string DataFile = "~/App_Data/umbraco-content.json";
        // Umbraco's id for the content recycle bin.
        public const int RecycleBinId = -20;

        private static readonly Lazy<ContentStore> _current = new Lazy<ContentStore>(Load);

        public static ContentStore Current { get { return _current.Value; } }

        public static void EnsureLoaded()
        {
            GC.KeepAlive(_current.Value);
        }

        // Every read or write of the lists below holds this lock.
        public readonly object Sync = new object();

        public List<NodeData> Content = new List<NodeData>();
        public List<NodeData> Media = new List<NodeData>();
        public List<ContentType> ContentTypes = new List<ContentType>();
        public List<RelationType> RelationTypes = new List<RelationType>();
        public List<Relation> Relations = new List<Relation>();
        public List<MemberData> Members = new List<MemberData>();

        // Content, media, members and document types share one id range, as Umbraco's nodes do.
        private int _lastNodeId = 1000;
        private int _lastRelationId;
        private int _lastRelationTypeId;

        public int NextNodeId() { return ++_lastNodeId; }
        public int NextRelationId() { return ++_lastRelationId; }
        public int NextRelationTypeId() { return ++_lastRelationTypeId; }

        /// <summary>Maps ~/ paths to the site folder; outside ASP.NET, to the program's folder.</summary>
        public static string MapPath(string virtualPath)
        {
            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath(virtualPath);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                virtualPath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>A missing data file gives an empty store; a file that cannot be read stops the start.</summary>
        private static ContentStore Load()
        {
            var store = new ContentStore();
            string path = MapPath(DataFile);
            if (!File.Exists(path))
                return store;

            StoreFile file;
            try
            {
                // Text that looks like a date stays text in property values.
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                file = JsonConvert.DeserializeObject<StoreFile>(File.ReadAllText(path), settings) ?? new StoreFile();
            }
            catch (JsonException ex)
            {
                throw new BootFailedException("The content data file " + path + " cannot be read: " + ex.Message, ex);
            }

            foreach (var ct in file.ContentTypes ?? new List<ContentTypeData>())
                store.ContentTypes.Add(new ContentType(ct.ParentId) { Id = ct.Id, Alias = ct.Alias, Name = ct.Name ?? ct.Alias });

            foreach (var node in (file.Content ?? new List<NodeData>()).Concat(file.Media ?? new List<NodeData>()))
            {
                node.Properties = PlainValues(node.Properties);
                if (node.CreateDate == default(DateTime)) node.CreateDate = DateTime.Now;
                if (node.UpdateDate == default(DateTime)) node.UpdateDate = node.CreateDate;
                node.CreatorName = node.CreatorName ?? "admin";
                node.WriterName = node.WriterName ?? node.CreatorName;
            }
            store.Content.AddRange(file.Content ?? new List<NodeData>());
            store.Media.AddRange(file.Media ?? new List<NodeData>());

            foreach (var rt in file.RelationTypes ?? new List<RelationTypeData>())
                store.RelationTypes.Add(new RelationType(rt.ChildObjectType, rt.ParentObjectType, rt.Alias) { Id = rt.Id, Name = rt.Name ?? rt.Alias });
            store._lastRelationTypeId = store.RelationTypes.Select(r => r.Id).DefaultIfEmpty(0).Max();

            foreach (var r in file.Relations ?? new List<RelationData>())
            {
                var type = store.RelationTypes.FirstOrDefault(t => t.Alias == r.RelationTypeAlias);
                if (type == null)
                    throw new BootFailedException("Relation " + r.ParentId + "->" + r.ChildId + " names an unknown relation type " + r.RelationTypeAlias);
                store.Relations.Add(new Relation(r.ParentId, r.ChildId, type) { Id = r.Id, Comment = r.Comment });
            }
            store._lastRelationId = store.Relations.Select(r => r.Id).DefaultIfEmpty(0).Max();

            foreach (var m in file.Members ?? new List<MemberData>())
            {
                m.PasswordHash = m.PasswordHash ?? HashPassword(m.Password ?? "");
                if (m.Key == Guid.Empty) m.Key = Guid.NewGuid();
                m.Password = null;
                m.Roles = m.Roles ?? new List<string>();
                m.Properties = PlainValues(m.Properties);
                if (m.CreateDate == default(DateTime)) m.CreateDate = DateTime.Now;
                store.Members.Add(m);
            }

            store._lastNodeId = Math.Max(store._lastNodeId, store.Content.Concat(store.Media).Select(n => n.Id)
                .Concat(store.Members.Select(m => m.Id)).Concat(store.ContentTypes.Select(c => c.Id)).DefaultIfEmpty(0).Max());
            return store;
        }

        /// <summary>
        /// Property values as Umbraco's editors store them: text, numbers and booleans as they are;
        /// JSON arrays or objects (selector editors) as their JSON text. Look-ups ignore case.
        /// </summary>
        public static Dictionary<string, object> PlainValues(IDictionary<string, object> values)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (values == null)
                return result;
            foreach (var kv in values)
                result[kv.Key] = PlainValue(kv.Value);
            return result;
        }

        public static object PlainValue(object value)
        {
            var jvalue = value as JValue;
            if (jvalue != null)
                return jvalue.Value;
            var token = value as JToken;
            return token != null ? token.ToString(Formatting.None) : value;
        }

        public static string HashPassword(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        public NodeData FindContent(int id)
        {
            return Content.FirstOrDefault(n => n.Id == id);
        }

        /// <summary>Published children of a node (-1 for the top level), in data-file and creation order.</summary>
        public List<NodeData> PublishedChildren(int parentId)
        {
            return Content.Where(n => n.ParentId == parentId && !n.Trashed).ToList();
        }

        public List<NodeData> Descendants(int id)
        {
            var result = new List<NodeData>();
            foreach (var child in Content.Where(n => n.ParentId == id).ToList())
            {
                result.Add(child);
                result.AddRange(Descendants(child.Id));
            }
            return result;
        }
    }
}
