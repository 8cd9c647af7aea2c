/*
 * Maps the <tab> child elements of a section to TabElement objects, keyed by each tab's Caption.
 * The framework creates one TabElement per <tab> through CreateNewElement and keys it with
 * GetElementKey. The public members then read or edit the list by index or by key. As a BasicMap,
 * tabs appear directly as <tab> entries, with no add, remove or clear tags.
 */
using System.Configuration;

namespace TelleNo.Config
{
    [ConfigurationCollection(typeof(TabElement), AddItemName = "tab", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class AdminUISectionTabCollection : ConfigurationElementCollection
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
                return "tab";
            }
        }

        public TabElement Item(int index)
        {
            return (TabElement)BaseGet(index);
        }
        /// <summary>
        /// Removes any element at index first, then inserts the new tab at that same index, so the
        /// tab order is kept.
        /// </summary>
        public void set_Item(int index, TabElement value)
        {
            if (BaseGet(index) != null)
            {
                BaseRemoveAt(index);
            }
            BaseAdd(index, value);
        }

        public void Add(TabElement tab)
        {
            BaseAdd(tab);
        }

        public void Clear()
        {
            BaseClear();
        }

        public void Remove(TabElement tab)
        {
            BaseRemove(tab);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
        /// <summary>
        /// Removes by key, and the keys are captions, so the argument must be a tab's caption
        /// rather than its name attribute.
        /// </summary>
        public void Remove(string name)
        {
            BaseRemove(name);
        }



        protected override ConfigurationElement CreateNewElement()
        {
            return new TabElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as TabElement).Caption;
        }
    }
}
