/*
 * Holds the goal entries of the promotions configuration as GoalsElement objects keyed by name.
 * Being an AddRemoveClearMap, it is filled from <add>, <remove> and <clear> tags. CreateNewElement
 * supplies each new entry and GetElementKey supplies its key.
 */
using System.Configuration;

namespace TelleNo.Config
{
    [ConfigurationCollection(typeof(GoalsElement), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    public class GoalsElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Empty: the collection declares no attributes of its own.
        /// </summary>
        static ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        protected override ConfigurationElement CreateNewElement()
        {
            return new GoalsElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name attribute is the key, so a <remove> tag and the string indexer both find a
            // goal by its name.
            return (element as GoalsElement).Name;
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        /// <summary>
        /// Looks a goal up by its name attribute; BaseGet returns null when no entry has that key.
        /// </summary>
        public GoalsElement this[string name]
        {
            get
            {
                return (GoalsElement)BaseGet(name);
            }
        }
    }
}
