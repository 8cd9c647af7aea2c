// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the base of Web API controllers that Umbraco routes
// itself (see UmbracoApplication.Boot).
using System.Web.Http;

namespace Umbraco.Web.WebApi
{
    public abstract class UmbracoApiController : ApiController
    {
    }
}
