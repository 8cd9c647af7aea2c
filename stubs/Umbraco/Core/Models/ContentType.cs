// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: document types.
using Umbraco.Core.Models.EntityBase;

namespace Umbraco.Core.Models
{
    public interface IContentType : IEntity
    {
        string Alias { get; set; }
        string Name { get; set; }
        /// <summary>The document type this one inherits from, or -1.</summary>
        int ParentId { get; set; }
    }

    public class ContentType : IContentType
    {
        public ContentType(int parentId)
        {
            ParentId = parentId;
        }

        /// <summary>0 until the document type is first saved.</summary>
        public int Id { get; internal set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
    }
}
