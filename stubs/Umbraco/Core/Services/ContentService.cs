// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: saving, publishing and trashing content, and the events
// those raise (Saved, Trashed). Every save publishes: the stand-in keeps one version of each node.
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Publishing;

namespace Umbraco.Core.Services
{
    public interface IContentService
    {
        IContent CreateContent(string name, int parentId, string contentTypeAlias, int userId = 0);
        PublishStatus SaveAndPublishWithStatus(IContent content, int userId = 0, bool raiseEvents = true);
        IContent GetById(int id);
        IEnumerable<IContent> GetChildren(int id);
        void MoveToRecycleBin(IContent content, int userId = 0);
    }

    public class ContentService : IContentService
    {
        public static event TypedEventHandler<IContentService, SaveEventArgs<IContent>> Saved;
        public static event TypedEventHandler<IContentService, MoveEventArgs<IContent>> Trashed;

        internal static string UserName(int userId)
        {
            return userId == 0 ? "admin" : "user " + userId;
        }

        /// <summary>A new, unsaved node (Id 0) of a document type that exists.</summary>
        public IContent CreateContent(string name, int parentId, string contentTypeAlias, int userId = 0)
        {
            if (ApplicationContext.Current.Services.ContentTypeService.GetContentType(contentTypeAlias) == null)
                throw new ArgumentException("No document type with alias " + contentTypeAlias, "contentTypeAlias");
            return new Content(name, parentId, contentTypeAlias);
        }

        /// <summary>Stores the node (a new one gets its id here), then raises Saved with it.</summary>
        public PublishStatus SaveAndPublishWithStatus(IContent content, int userId = 0, bool raiseEvents = true)
        {
            var entity = content as Content;
            if (entity == null)
                throw new ArgumentException("Only content from ContentService can be saved", "content");

            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var node = entity.Id == 0 ? null : store.FindContent(entity.Id);
                if (node == null)
                {
                    node = new NodeData
                    {
                        Id = entity.Id != 0 ? entity.Id : store.NextNodeId(),
                        CreateDate = DateTime.Now,
                        CreatorName = UserName(userId)
                    };
                    store.Content.Add(node);
                }
                node.Name = entity.Name;
                node.ParentId = entity.ParentId;
                node.DocumentTypeAlias = entity.ContentTypeAlias;
                node.Properties = ContentStore.PlainValues(entity.Properties.ToDictionary(p => p.Alias, p => p.Value));
                node.UpdateDate = DateTime.Now;
                node.WriterName = UserName(userId);
                entity.Id = node.Id;
            }

            var saved = Saved;
            if (raiseEvents && saved != null)
                saved(this, new SaveEventArgs<IContent>(content));
            return new PublishStatus(content, PublishStatusType.Success);
        }

        /// <summary>A copy of the node, or null when there is none.</summary>
        public IContent GetById(int id)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var node = store.FindContent(id);
                return node == null ? null : Content.FromNode(node);
            }
        }

        public IEnumerable<IContent> GetChildren(int id)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return store.Content.Where(n => n.ParentId == id).Select(n => (IContent)Content.FromNode(n)).ToList();
        }

        /// <summary>
        /// Moves the node under the recycle bin; it and its descendants are no longer published. Raises
        /// Trashed with the node and each descendant.
        /// </summary>
        public void MoveToRecycleBin(IContent content, int userId = 0)
        {
            var store = ContentStore.Current;
            var moved = new List<MoveEventInfo<IContent>>();
            lock (store.Sync)
            {
                var node = store.FindContent(content.Id);
                if (node == null)
                    throw new ArgumentException("No content with id " + content.Id, "content");
                node.ParentId = ContentStore.RecycleBinId;
                node.Trashed = true;
                node.UpdateDate = DateTime.Now;
                node.WriterName = UserName(userId);
                moved.Add(new MoveEventInfo<IContent>(Content.FromNode(node), ContentStore.RecycleBinId));
                foreach (var descendant in store.Descendants(node.Id))
                {
                    descendant.Trashed = true;
                    moved.Add(new MoveEventInfo<IContent>(Content.FromNode(descendant), descendant.ParentId));
                }
            }

            var trashed = Trashed;
            if (trashed != null)
                trashed(this, new MoveEventArgs<IContent>(moved));
        }
    }
}
