// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: site members. Each IMember is a copy: changes reach the
// store only through MemberService.Save.
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.EntityBase;

namespace Umbraco.Core.Models
{
    public interface IMember : IEntity
    {
        string Username { get; }
        string Email { get; set; }
        string Name { get; set; }
        /// <summary>The member property's value, or null when it has none.</summary>
        object GetValue(string propertyTypeAlias);
        void SetValue(string propertyTypeAlias, object value);
    }

    public class Member : IMember
    {
        private readonly Dictionary<string, object> _properties;

        internal Member(MemberData data)
        {
            Id = data.Id;
            Username = data.Username;
            Email = data.Email;
            Name = data.Name;
            _properties = new Dictionary<string, object>(data.Properties, StringComparer.OrdinalIgnoreCase);
        }

        public int Id { get; private set; }
        public string Username { get; private set; }
        public string Email { get; set; }
        public string Name { get; set; }

        internal Dictionary<string, object> Properties { get { return _properties; } }

        public object GetValue(string propertyTypeAlias)
        {
            object value;
            return _properties.TryGetValue(propertyTypeAlias, out value) ? value : null;
        }

        public void SetValue(string propertyTypeAlias, object value)
        {
            _properties[propertyTypeAlias] = value;
        }
    }
}
