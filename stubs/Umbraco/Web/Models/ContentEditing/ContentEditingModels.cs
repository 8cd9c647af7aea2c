// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: what the stand-in's back-office entry points
// (Umbraco.Web.Editors) take and return, as plain JSON.
using System.Collections.Generic;

namespace Umbraco.Web.Models.ContentEditing
{
    /// <summary>
    /// A content node as the editor saves it. Id 0 (or left out) creates a node under ParentId of the
    /// document type ContentTypeAlias; otherwise the given Name and Properties replace the stored ones,
    /// the node keeps the properties not given, and ParentId and ContentTypeAlias are not changed.
    /// </summary>
    public class ContentItemSave
    {
        public int Id { get; set; }
        public int ParentId { get; set; } = -1;
        public string Name { get; set; }
        public string ContentTypeAlias { get; set; }
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A document type as the editor saves it; matched by Id, else by Alias. ParentId is the document
    /// type it inherits from (-1: none); left out, a stored type keeps its own.
    /// </summary>
    public class DocumentTypeSave
    {
        public int Id { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public int? ParentId { get; set; }
    }
}
