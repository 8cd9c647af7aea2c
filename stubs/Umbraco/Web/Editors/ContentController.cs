// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the back office's content editing, as far as an editor's
// save and delete are needed to raise ContentService.Saved and ContentService.Trashed over HTTP:
//   POST umbraco/backoffice/UmbracoApi/Content/PostSave       body: ContentItemSave as JSON
//   POST umbraco/backoffice/UmbracoApi/Content/DeleteById?id=N (moves the node to the recycle bin)
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;

namespace Umbraco.Web.Editors
{
    [PluginController("UmbracoApi")]
    public class ContentController : UmbracoApiController
    {
        /// <summary>
        /// Creates or updates the node and saves and publishes it (raising Saved); returns the node as
        /// stored. 404 for an unknown id, 400 for a missing body, name or unknown document type.
        /// </summary>
        [HttpPost]
        public ContentItemSave PostSave(ContentItemSave contentItem)
        {
            if (contentItem == null)
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "No content item given"));

            var contentService = ApplicationContext.Current.Services.ContentService;
            IContent content;
            if (contentItem.Id == 0)
            {
                if (string.IsNullOrWhiteSpace(contentItem.Name))
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "A new node needs a name"));
                try
                {
                    content = contentService.CreateContent(contentItem.Name, contentItem.ParentId, contentItem.ContentTypeAlias);
                }
                catch (ArgumentException ex)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
                }
            }
            else
            {
                content = contentService.GetById(contentItem.Id);
                if (content == null)
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "No content with id " + contentItem.Id));
                if (!string.IsNullOrWhiteSpace(contentItem.Name))
                    content.Name = contentItem.Name;
            }

            foreach (var property in contentItem.Properties ?? new System.Collections.Generic.Dictionary<string, object>())
                content.SetValue(property.Key, ContentStore.PlainValue(property.Value));

            contentService.SaveAndPublishWithStatus(content);
            return ToModel(contentService.GetById(content.Id));
        }

        /// <summary>Moves the node and its descendants to the recycle bin (raising Trashed). 404 for an unknown id.</summary>
        [HttpPost, HttpDelete]
        public HttpResponseMessage DeleteById(int id)
        {
            var contentService = ApplicationContext.Current.Services.ContentService;
            var content = contentService.GetById(id);
            if (content == null)
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, "No content with id " + id);
            contentService.MoveToRecycleBin(content);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        private static ContentItemSave ToModel(IContent content)
        {
            return new ContentItemSave
            {
                Id = content.Id,
                ParentId = content.ParentId,
                Name = content.Name,
                ContentTypeAlias = content.ContentTypeAlias,
                Properties = content.Properties.ToDictionary(p => p.Alias, p => p.Value)
            };
        }
    }
}
