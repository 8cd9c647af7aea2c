// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: document types and the event their save raises
// (SavedContentType).
using System.Linq;
using Umbraco.Core.Events;
using Umbraco.Core.Models;

namespace Umbraco.Core.Services
{
    public interface IContentTypeService
    {
        IContentType GetContentType(string alias);
        IContentType GetContentType(int id);
        void Save(IContentType contentType, int userId = 0);
    }

    public class ContentTypeService : IContentTypeService
    {
        public static event TypedEventHandler<IContentTypeService, SaveEventArgs<IContentType>> SavedContentType;

        private static IContentType Copy(ContentType stored)
        {
            return stored == null ? null : new ContentType(stored.ParentId) { Id = stored.Id, Alias = stored.Alias, Name = stored.Name };
        }

        /// <summary>A copy of the document type with this alias, or null.</summary>
        public IContentType GetContentType(string alias)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return Copy(store.ContentTypes.FirstOrDefault(c => c.Alias == alias));
        }

        /// <summary>A copy of the document type with this id, or null (so for -1, "no parent").</summary>
        public IContentType GetContentType(int id)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
                return Copy(store.ContentTypes.FirstOrDefault(c => c.Id == id));
        }

        /// <summary>Stores the document type (matched by id, else by alias; otherwise added), then raises SavedContentType.</summary>
        public void Save(IContentType contentType, int userId = 0)
        {
            var store = ContentStore.Current;
            lock (store.Sync)
            {
                var stored = store.ContentTypes.FirstOrDefault(c => contentType.Id != 0 ? c.Id == contentType.Id : c.Alias == contentType.Alias);
                if (stored == null)
                {
                    stored = new ContentType(contentType.ParentId) { Id = contentType.Id != 0 ? contentType.Id : store.NextNodeId() };
                    store.ContentTypes.Add(stored);
                }
                stored.Alias = contentType.Alias;
                stored.Name = contentType.Name ?? contentType.Alias;
                stored.ParentId = contentType.ParentId;
                var entity = contentType as ContentType;
                if (entity != null)
                    entity.Id = stored.Id;
            }

            var saved = SavedContentType;
            if (saved != null)
                saved(this, new SaveEventArgs<IContentType>(contentType));
        }
    }
}
