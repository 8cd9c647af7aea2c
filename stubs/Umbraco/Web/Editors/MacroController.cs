// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: XSLT macros, as far as a page needs one rendered. Umbraco
// renders a macro's XSLT file (~/xslt/<name>.xslt) with XslCompiledTransform over a <macro> element that
// holds the macro's parameters, and hands it the extension objects registered in
// ~/config/xsltExtensions.config (<ext assembly="<bin assembly>" type="<class>" alias="<alias>" />),
// each an instance of its class under the namespace urn:<alias>:
//   GET umbraco/backoffice/UmbracoApi/Macro/RenderXslt?name=<name>[&<parameter>=<value>...]
// answers the rendered text (text/html). 404 for a file that does not exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Umbraco.Core;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;

namespace Umbraco.Web.Editors
{
    [PluginController("UmbracoApi")]
    public class MacroController : UmbracoApiController
    {
        public const string ExtensionsFile = "~/config/xsltExtensions.config";

        /// <summary>Renders ~/xslt/<name>.xslt; every other query string value is a macro parameter.</summary>
        [HttpGet]
        public HttpResponseMessage RenderXslt(string name)
        {
            string file = ContentStore.MapPath("~/xslt/" + Path.GetFileName(name ?? "") + ".xslt");
            if (!File.Exists(file))
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, "No XSLT file " + name + ".xslt");

            var macro = new XElement("macro", Request.GetQueryNameValuePairs()
                .Where(p => p.Key != "name")
                .Select(p => new XElement(p.Key, p.Value)));

            var transform = new XslCompiledTransform();
            transform.Load(file, new XsltSettings(true, false), new XmlUrlResolver());
            var arguments = new XsltArgumentList();
            foreach (var extension in LoadExtensions())
                arguments.AddExtensionObject("urn:" + extension.Key, extension.Value);

            var output = new StringWriter();
            using (var input = macro.CreateReader())
            using (var writer = XmlWriter.Create(output, transform.OutputSettings))
                transform.Transform(input, arguments, writer);

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(output.ToString(), Encoding.UTF8, "text/html")
            };
        }

        /// <summary>The registered extension objects by alias; none when the file does not exist.</summary>
        private static Dictionary<string, object> LoadExtensions()
        {
            var extensions = new Dictionary<string, object>();
            string path = ContentStore.MapPath(ExtensionsFile);
            if (!File.Exists(path))
                return extensions;

            foreach (var ext in XDocument.Load(path).Root.Elements("ext"))
            {
                string alias = (string)ext.Attribute("alias");
                string assemblyName = ((string)ext.Attribute("assembly")).Replace("/bin/", "").Replace("\\bin\\", "");
                Type type = Assembly.Load(assemblyName).GetType((string)ext.Attribute("type"));
                if (type == null)
                    throw new InvalidOperationException("XSLT extension " + alias + ": no type " + ext.Attribute("type") + " in " + assemblyName + " (see " + ExtensionsFile + ")");
                extensions.Add(alias, Activator.CreateInstance(type));
            }
            return extensions;
        }
    }
}
