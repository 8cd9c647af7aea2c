/*
 * Describes one admin UI tab read from a <tab> element: a required name and caption, flags for
 * showing save, delete and print actions and for visibility, and optional tabManager and path
 * strings. A static constructor builds the property table once for the type. Properties hands that
 * table to the configuration framework, which uses it to parse the attributes and apply defaults.
 * Each getter converts the stored value with Convert, so callers get a plain string or bool.
 */
using System;
using System.Configuration;

namespace TelleNo.Config
{
    public class TabElement : ConfigurationElement
    {
        static ConfigurationProperty t_propName;
        static ConfigurationProperty t_propCaption;
        static ConfigurationProperty t_propShowSave;
        static ConfigurationProperty t_propShowDelete;
        static ConfigurationProperty t_propShowPrint;
        static ConfigurationProperty t_propVisible;
        static ConfigurationProperty t_propTabManager;
        static ConfigurationProperty t_propPath;
        static ConfigurationPropertyCollection t_properties;

        /// <summary>
        /// Runs once before the type is first used. Because Properties is overridden, the defaults
        /// set here are the ones that apply: showSave, showDelete and showPrint fall back to false,
        /// visible to true, and the two optional strings to null.
        /// </summary>
        static TabElement()
        {
            // IsRequired means a <tab> without a name or caption fails to load. The caption
            // matters most, since AdminUISectionTabCollection keys its tabs by it.
            t_propName = new ConfigurationProperty("name", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            t_propCaption = new ConfigurationProperty("caption", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            t_propShowSave = new ConfigurationProperty("showSave", typeof(bool), false);
            t_propShowDelete = new ConfigurationProperty("showDelete", typeof(bool), false);
            t_propShowPrint = new ConfigurationProperty("showPrint", typeof(bool), false);
            t_propVisible = new ConfigurationProperty("visible", typeof(bool), true);
            t_propTabManager = new ConfigurationProperty("tabManager", typeof(string), null);
            t_propPath = new ConfigurationProperty("path", typeof(string), null);

            t_properties = new ConfigurationPropertyCollection();

            t_properties.Add(t_propName);
            t_properties.Add(t_propCaption);
            t_properties.Add(t_propShowSave);
            t_properties.Add(t_propShowDelete);
            t_properties.Add(t_propShowPrint);
            t_properties.Add(t_propVisible);
            t_properties.Add(t_propTabManager);
            t_properties.Add(t_propPath);
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get
            {
                return Convert.ToString(base[t_propName]);
            }
        }

        [ConfigurationProperty("caption", IsRequired = true)]
        public string Caption
        {
            get
            {
                return Convert.ToString(base[t_propCaption]);
            }
        }

        [ConfigurationProperty("showSave", IsRequired = false)]
        public bool ShowSave
        {
            get
            {
                // A missing showSave yields its default of false; a present value is parsed as a
                // bool by the framework before Convert.ToBoolean sees it.
                return Convert.ToBoolean(base[t_propShowSave]);
            }
        }

        [ConfigurationProperty("showDelete", IsRequired = false)]
        public bool ShowDelete
        {
            get
            {
                return Convert.ToBoolean(base[t_propShowDelete]);
            }
        }

        [ConfigurationProperty("showPrint", IsRequired = false)]
        public bool ShowPrint
        {
            get
            {
                return Convert.ToBoolean(base[t_propShowPrint]);
            }
        }

        /// <summary>
        /// With Properties overridden, this attribute is not read, and the default of true comes
        /// from the static constructor, so change both together.
        /// </summary>
        [ConfigurationProperty("visible", DefaultValue = true, IsRequired = false)]
        public bool Visible
        {
            get
            {
                return Convert.ToBoolean(base[t_propVisible]);
            }
        }

        [ConfigurationProperty("tabManager", IsRequired = false)]
        public string TabManager
        {
            get
            {
                // An absent tabManager reads as an empty string, because Convert.ToString turns a
                // null stored value into "".
                return Convert.ToString(base[t_propTabManager]);
            }
        }

        [ConfigurationProperty("path", IsRequired = false)]
        public string Path
        {
            get
            {
                // The path getter works like TabManager: when the attribute is missing, the result
                // is "" rather than null.
                return Convert.ToString(base[t_propPath]);
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return t_properties;
            }
        }
    }
}
