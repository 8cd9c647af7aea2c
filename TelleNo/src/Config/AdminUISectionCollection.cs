/*
 * Maps the <section> child elements of an admin UI configuration block to SectionElement objects,
 * keyed by each element's Url. The framework calls CreateNewElement once for every <section> it
 * reads and GetElementKey to index it. The public methods then read and edit that list by position
 * or by key. Because the collection is a BasicMap, entries are written directly as <section> tags
 * rather than through add, remove or clear tags.
 */
using System.Configuration;

namespace TelleNo.Config
{
    [ConfigurationCollection(typeof(belvoVel.Config.SectionElement), AddItemName = "section", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class AdminUISectionCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }


        protected override string ElementName
        {
            get
            {
                return "section";
            }
        }

        public belvoVel.Config.SectionElement Item(int index)
        {
            return (belvoVel.Config.SectionElement)BaseGet(index);
        }
        /// <summary>
        /// Replaces the element at index while keeping its position: the old entry is removed
        /// first, then the new one is inserted at the same index.
        /// </summary>
        public void set_Item(int index, belvoVel.Config.SectionElement value)
        {
            if (BaseGet(index) != null)
            {
                BaseRemoveAt(index);
            }
            BaseAdd(index, value);
        }

        public void Add(belvoVel.Config.SectionElement sec)
        {
            BaseAdd(sec);
        }

        public void Clear()
        {
            BaseClear();
        }

        public void Remove(belvoVel.Config.SectionElement sec)
        {
            BaseRemove(sec);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
        /// <summary>
        /// The string is matched against the keys that GetElementKey produces, which are Url
        /// values, so pass a section's URL here rather than a name.
        /// </summary>
        public void Remove(string name)
        {
            BaseRemove(name);
        }



        protected override ConfigurationElement CreateNewElement()
        {
            return new belvoVel.Config.SectionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The key is the Url, so the framework looks up and removes sections by that
            // attribute.
            return (element as belvoVel.Config.SectionElement).Url;
        }
    }
}
