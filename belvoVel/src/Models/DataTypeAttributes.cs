using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace belvoVel.Models
{
    /// <summary>
    /// Type attributes
    /// 
    /// </summary>
    [XmlRoot("dataTypeAttributes")]
    public class DataTypeAttributes : Dictionary<string, object>, IXmlSerializable
    {
        public DataTypeAttributes() : base() { }
        public DataTypeAttributes(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public XmlSchema GetSchema()
        {
            // This method is no longer necessary in the IXmlSerializable 
            // interface and it should not be used.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keyser = new XmlSerializer(typeof(string));
            XmlSerializer valser = new XmlSerializer(typeof(object));

            bool IsEmptyElement = reader.IsEmptyElement;

            // Move past container
            reader.Read();
            if (IsEmptyElement)
                return;

            while (!(reader.NodeType == System.Xml.XmlNodeType.EndElement))
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                string key = Convert.ToString(keyser.Deserialize(reader));
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                object value = valser.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);


                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keyser = new XmlSerializer(typeof(string));
            XmlSerializer valser = new XmlSerializer(typeof(object));

            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keyser.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");

                valser.Serialize(writer, this[key]);

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Imports the specified dictionary through the Add method.
        /// </summary>
        /// <param name="dict"></param>
        public void Import(Dictionary<string, object> dict)
        {
            foreach (KeyValuePair<string, object> kvp in dict)
            {
                this.Add(kvp.Key, kvp.Value);
            }
        }


        /// <summary>
        /// Serializes the database attributes
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DataTypeAttributes));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }


        /// <summary>
        /// Deserializes the database attributes from xml
        /// </summary>
        /// <param name="xml"></param>
        public void Deserialize(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DataTypeAttributes));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                DataTypeAttributes attributes = (DataTypeAttributes)serializer.Deserialize(reader);
                this.Import(attributes);
            }
        }



        /// <summary>
        /// Gets the safe string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetSafeString(string key)
        {
            if (this.ContainsKey(key))
                return Convert.ToString(this[key]);
            else
                return "";
        }

        /// <summary>
        /// Gets the safe string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="safeValue">The safe value.</param>
        /// <returns></returns>
        public string GetSafeString(string key, string safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToString(this[key]);
            else
                return safeValue;
        }
        /// <summary>
        /// Gets the safe integer.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public int GetSafeInteger(string key)
        {
            if (this.ContainsKey(key))
                return Convert.ToInt32(this[key]);
            else
                return 1;
        }
        /// <summary>
        /// Gets the safe integer.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="safeValue">The safe value.</param>
        /// <returns></returns>
        public int GetSafeInteger(string key, int safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToInt32(this[key]);
            else
                return safeValue;
        }



        /// <summary>
        /// Gets the safe DateTime.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public DateTime GetSafeDate(string key)
        {
            if (this.ContainsKey(key))
                return Convert.ToDateTime(this[key]);
            else
                return DateTime.Now;
        }
        /// <summary>
        /// Gets the safe DateTime.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="safeValue">The safe value.</param>
        /// <returns></returns>
        public DateTime GetSafeDate(string key, DateTime safeValue)
        {
            if (this.ContainsKey(key))
                return Convert.ToDateTime(this[key]);
            else
                return safeValue;
        }

    }
}
