// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the Umbraco context. Umbraco makes one per request; the
// plug-in reads it in static initialisers, so the stand-in keeps a single one that always exists.
namespace Umbraco.Web
{
    public class UmbracoContext
    {
        public static UmbracoContext Current { get; } = new UmbracoContext();
    }
}
