/*
 * Registers startup work with Umbraco. Whenever a content type is saved, it makes sure the
 * catalogues root content exists. Once the application has started, it maps a Web API route and
 * sets JSON serialisation to ignore reference loops.
 */
using System.Web.Http;
using System.Web.Routing;
using Umbraco.Core.Services;
using Umbraco.Core.Models;
using Umbraco.Core.Events;
using Umbraco.Core;
using System.Linq;
using Umbraco.Web;
using TelleNo.Umbraco.Content;
using Newtonsoft.Json;
using TelleNo.Umbraco.Content.PropertyEditorTypes;

namespace TelleNo.Umbraco.App_EventHandler.Events
{
    public class StartedEvent : IApplicationEventHandler, umbraco.interfaces.IApplicationStartupHandler
    {
        public StartedEvent()
        {
            ContentTypeService.SavedContentType += CreateflxCataloguesNode;
        }

        private void CreateflxCataloguesNode(IContentTypeService sender, SaveEventArgs<IContentType> e)
        {
            var umbracoHelper = new UmbracoHelper(UmbracoContext.Current);

            var content = umbracoHelper.TypedSearch(elvavelCataloguesData.elvavelCataloguesContentTypeAlias, true).FirstOrDefault();

            // A catalogues node is created only when the search finds none. It is placed at the
            // content root (parent id -1), created by user 0, then saved and published.
            if (content == null)
            {
                var cs = new ContentService();
                var node = cs.CreateContent(elvavelCataloguesData.elvavelCataloguesContentName, -1, elvavelCataloguesData.elvavelCataloguesContentTypeAlias, 0);
                cs.SaveAndPublishWithStatus(node, 0, true);

            }
        }

        public void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            return;
        }

        public void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            // Maps api/{controller}/{action}/{id}, with id optional, to Web API controllers.
            RouteTable.Routes.MapHttpRoute(
                name: "elvavelCatalogue",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
        );

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // With loops ignored, objects that refer back to each other serialise without an
            // exception.
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings = settings;
        }

        public void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            return;
        }
    }
}
