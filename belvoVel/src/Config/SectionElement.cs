/*
 * Configuration section that exposes one required "url" attribute as a string.
 */
using System;
using System.Configuration;

namespace belvoVel.Config
{
    public class SectionElement : ConfigurationSection
    {
        private static ConfigurationProperty s_propUrl;
        private static ConfigurationPropertyCollection s_properties;


        static SectionElement()
        {
            s_propUrl = new ConfigurationProperty("url", typeof(string), null,
                ConfigurationPropertyOptions.IsRequired);
            s_properties = new ConfigurationPropertyCollection();
            s_properties.Add(s_propUrl);
        }

        [ConfigurationProperty("url", IsRequired = true)]
        public string Url
        {
            // Reads through the property object built in the static constructor; Convert.ToString
            // turns a null value into an empty string.
            get { return Convert.ToString(base[s_propUrl]); }
        }
    }
}
