using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web;
using belvoVel.Models;

namespace belvoVel.Services
{
    /// <summary>
    /// A string-keyed argument bag that round-trips through XML as item, key and value elements.
    /// </summary>
    [XmlRoot("arguments")]
    public class ProviderArguments : Dictionary<string, object>, IXmlSerializable 
    {
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Values are deserialized as object, so only types this serializer can resolve are
            // read back.
            XmlSerializer kSerializer = new XmlSerializer(typeof(string));
            XmlSerializer oSerializer = new XmlSerializer(typeof(object));
                        
            // The flag is captured before Read moves past the element. An empty arguments element
            // then yields an empty dictionary with no end tag to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            
            if (wasEmpty)
                return;

            // Item elements are consumed until the arguments end tag. Each item must hold a key
            // element followed by a value element, in that order.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");


                reader.ReadStartElement("key");
                string key = Convert.ToString(kSerializer.Deserialize(reader));
                reader.ReadEndElement();

                reader.ReadStartElement("value");
               
                // A DataTypeAttributes value (see WriteXml) is read under its own root element.
                object value = reader.IsStartElement("dataTypeAttributes") ? new XmlSerializer(typeof(DataTypeAttributes)).Deserialize(reader) : oSerializer.Deserialize(reader);
                
                reader.ReadEndElement();

                // Add throws on a duplicate key inside the XML.
                Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer kSerializer = new XmlSerializer(typeof(string));
            XmlSerializer oSerializer = new XmlSerializer(typeof(object));
                        
            object value;
            
            // Keys are written in enumeration order. Each value other than DataTypeAttributes goes
            // through the object serializer, so its runtime type must be serializable.
            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                
                kSerializer.Serialize(writer, key);
                writer.WriteEndElement();


                writer.WriteStartElement("value");

                value = this[key];             
              
                // Import stores a nested dictionary as DataTypeAttributes, which the object
                // serializer cannot write, so it is written under its own root element.
                if (value is DataTypeAttributes)
                    new XmlSerializer(typeof(DataTypeAttributes)).Serialize(writer, value);
                else
                    oSerializer.Serialize(writer, value);


                writer.WriteEndElement();

                writer.WriteEndElement();
            }

        }

        public void Import(Dictionary<string, object> dict)
        {
            foreach (KeyValuePair<string, object> kvp in dict)
            {
                // Only an exact Dictionary<string,object> is converted to DataTypeAttributes.
                // Subclasses and other map types are stored unchanged.
                if (kvp.Value != null && kvp.Value.GetType() == typeof(Dictionary<string,object>))

                {
                    // if this is dict we have a dynamic object, pull out the values we know about.
                    DataTypeAttributes attribs = new DataTypeAttributes();
                    attribs.Import((Dictionary<string, object>)kvp.Value);

                    Add(kvp.Key, attribs);
                }
                else
                {
                    // Add throws if a key already exists in this dictionary or appears twice in
                    // the input.
                    Add(kvp.Key, kvp.Value);
                }

            }

        }

        //Return a string or default ""
        public string GetSafeString(string key)
        {
            if (this.ContainsKey(key))
                return Convert.ToString(this[key]);
            else
                return "";
        }

        //Return a string or a safe value if no key
        public string GetSafeString(string key, string safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToString(this[key]);
            else
                return safeValue;
        }

        //Return an integer or default 1
        public int GetSafeInteger(string key)
        {
            // The key must exist and hold a convertible value. A stored null yields 0, not the
            // default of 1.
            if (this.ContainsKey(key))
                return Convert.ToInt32(this[key]);
            else
                return 1;
        }

        //Return an integer or a safe value if no key
        public int GetSafeInteger(string key, int safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToInt32(this[key]);
            else
                return safeValue;
        }


        //Return a date or default the current date
        public DateTime GetSafeDate(string key)
        {
            // The missing-key default is the local time at the moment of the call.
            if (this.ContainsKey(key))
                return Convert.ToDateTime(this[key]);
            else
                return DateTime.Now;
        }

        //Return a date or a safe value if no key
        public DateTime GetSafeDate(string key, DateTime safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToDateTime(this[key]);
            else
                return safeValue;
        }

    }
}
