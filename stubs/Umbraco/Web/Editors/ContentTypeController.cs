// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the back office's document type save, as far as it is
// needed to raise ContentTypeService.SavedContentType over HTTP:
//   POST umbraco/backoffice/UmbracoApi/ContentType/PostSave   body: DocumentTypeSave as JSON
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
    public class ContentTypeController : UmbracoApiController
    {
        /// <summary>
        /// Creates or updates the document type (matched by id, else by alias) and raises
        /// SavedContentType; returns it as stored. 400 without an alias, 404 for an unknown id.
        /// </summary>
        [HttpPost]
        public DocumentTypeSave PostSave(DocumentTypeSave contentType)
        {
            if (contentType == null || string.IsNullOrWhiteSpace(contentType.Alias))
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "A document type needs an alias"));

            var service = ApplicationContext.Current.Services.ContentTypeService;
            var entity = contentType.Id != 0 ? service.GetContentType(contentType.Id) : service.GetContentType(contentType.Alias);
            if (entity == null && contentType.Id != 0)
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "No document type with id " + contentType.Id));
            entity = entity ?? new ContentType(-1);
            entity.Alias = contentType.Alias;
            entity.Name = contentType.Name ?? entity.Name ?? contentType.Alias;
            entity.ParentId = contentType.ParentId ?? entity.ParentId;

            service.Save(entity);
            return new DocumentTypeSave { Id = entity.Id, Alias = entity.Alias, Name = entity.Name, ParentId = entity.ParentId };
        }
    }
}
