/*
 * Reads one reward entry with two string attributes: a name, used as its key in
 * RewardsElementCollection, and a type.
 */
using System;
using System.Configuration;

namespace TelleNo
{
    public class RewardsElement : ConfigurationElement
    {
        static ConfigurationProperty _rewardName;
        static ConfigurationProperty _rewardType;
        static ConfigurationPropertyCollection _elementProperties = null;

        /// <summary>
        /// The property fields are static yet reassigned by each constructor call, so every
        /// instance reads through the table built last, which Properties passes to the framework.
        /// </summary>
        public RewardsElement()
        {
            _elementProperties = new ConfigurationPropertyCollection();
            _rewardName = new ConfigurationProperty("name", typeof(string));
            _rewardType = new ConfigurationProperty("type", typeof(string));
            _elementProperties.Add(_rewardName);
            _elementProperties.Add(_rewardType);
        }

        public string Name
        {
            get
            {
                return (string)base[_rewardName];
            }
        }

        public string Type
        {
            get
            {
                return (string)base[_rewardType];
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _elementProperties;
            }
        }
    }
}
