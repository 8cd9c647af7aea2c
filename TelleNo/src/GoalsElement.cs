/*
 * Reads one goal entry with two string attributes: a name, used as its key in
 * GoalsElementCollection, and a type.
 */
using System;
using System.Configuration;

namespace TelleNo
{
    public class GoalsElement : ConfigurationElement
    {
        static ConfigurationProperty _goalName;
        static ConfigurationProperty _goalType;
        static ConfigurationPropertyCollection _elementProperties = null;

        /// <summary>
        /// The property fields are static but rebuilt by every constructor call, so all instances
        /// share the objects made most recently, and Properties returns that shared table to the
        /// framework.
        /// </summary>
        public GoalsElement()
        {
            _elementProperties = new ConfigurationPropertyCollection();
            _goalName = new ConfigurationProperty("name", typeof(string));
            _goalType = new ConfigurationProperty("type", typeof(string));
            _elementProperties.Add(_goalName);
            _elementProperties.Add(_goalType);
        }

        public string Name
        {
            get
            {
                return (string)base[_goalName];
            }
        }

        public string Type
        {
            get
            {
                return (string)base[_goalType];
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
