using belvoVel.Models;
using System;
using System.Xml.Serialization;
namespace TelleNo.DataTypes
{
    /// <summary>
    /// Abstract base holding the shared ID and audit stamps; XmlSerializer writes the stamps as
    /// attributes of the record's element and the ID, of any type, as a typed child element.
    /// </summary>
    public abstract class DataType
    {


        /// <summary>
        /// Typed as object so a subclass can use any key type.
        /// </summary>
        private object _id;

        [XmlElement("ID")]
        public object ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private DateTime _createdOn;

        [XmlAttribute("CreatedOn")]
        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set { _createdOn = value; }
        }

        private String _createdBy;

        [XmlAttribute("CreatedBy")]
        public String CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }



        /// <summary>
        /// Not nullable, so an unmodified record holds DateTime.MinValue here rather than an empty
        /// value.
        /// </summary>
        private DateTime _modifiedOn;

        [XmlAttribute("ModifiedOn")]
        public DateTime ModifiedOn
        {
            get { return _modifiedOn; }
            set { _modifiedOn = value; }
        }

        private String _modifiedBy;

        [XmlAttribute("ModifiedBy")]
        public String ModifiedBy
        {
            get { return _modifiedBy; }
            set { _modifiedBy = value; }
        }

        /// <summary>
        /// A public field rather than a property, created with every instance so it is never null
        /// after construction.
        /// </summary>
        public DataTypeAttributes Attributes = new DataTypeAttributes();

    }
}
