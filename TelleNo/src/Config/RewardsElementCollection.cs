/*
 * Holds the reward entries of the promotions configuration as RewardsElement objects keyed by
 * name. As an AddRemoveClearMap, it is filled from <add>, <remove> and <clear> tags.
 * CreateNewElement supplies each new entry and GetElementKey supplies its key.
 */
using System.Configuration;

namespace TelleNo.Config
{
    [ConfigurationCollection(typeof(RewardsElement), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    public class RewardsElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Empty: the collection declares no attributes of its own.
        /// </summary>
        static ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();


        protected override ConfigurationElement CreateNewElement()
        {
            return new RewardsElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name attribute is the key, so <remove> tags and the string indexer locate a
            // reward by name.
            return (element as RewardsElement).Name;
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
        /// Looks a reward up by its name attribute; BaseGet returns null when no entry has that
        /// key.
        /// </summary>
        public RewardsElement this[string name]
        {
            get
            {
                return (RewardsElement)BaseGet(name);
            }
        }
    }
}
