using System;
using System.Reflection;
using Umbraco.Core.Models;
using Umbraco.Web;

namespace TelleNo.Umbraco.Resolvers
{
    /// <summary>
    /// Copies values from a published content item onto the public properties of T by matching
    /// property names, mutating the model passed in.
    /// </summary>
    public class MapUmbracoToModelResolver<T>
    {
        private IPublishedContent _content;
        private T _model;
        private UmbracoHelper _umbracoHelper = new UmbracoHelper(UmbracoContext.Current);

        public MapUmbracoToModelResolver(T model, IPublishedContent content)
        {
            _model = model;
            // The content is looked up again by its Id through the helper, so only the Id of the
            // argument is used.
            _content = _umbracoHelper.TypedContent(content.Id);

            Map(_model, _content);
        }

        private void Map(T model, IPublishedContent content)
        {
            Type _type = typeof(T);

            foreach (PropertyInfo _prop in _type.GetProperties())
            {
                // Any property whose name contains "ID" anywhere, such as "PaymentIDs" or "GUID",
                // receives the content Id, so such properties must be able to hold an int.
                if (_prop.Name.Contains("ID"))
                {
                    _prop.SetValue(model, content.Id);
                }
                else if ((_prop.PropertyType.IsValueType || _prop.PropertyType.ToString() == "System.String") && content.GetPropertyValue(_prop.Name) != null)
                {
                    // The value is HTML-decoded before conversion, so a stored "a&amp;b" lands on
                    // the model as "a&b" and plain text such as "a&b" stays as it is; this needs a
                    // current HTTP context.
                    string htmlDecode = System.Web.HttpContext.Current.Server.HtmlDecode(content.GetPropertyValue(_prop.Name).ToString());

                    // Sets the value from umbraco content into the model.  
                    _prop.SetValue(model, Convert.ChangeType(htmlDecode, _prop.PropertyType), null);

                }
            }
        }

        public T GetModel
        {
            get { return _model; }
        }
    }
}
