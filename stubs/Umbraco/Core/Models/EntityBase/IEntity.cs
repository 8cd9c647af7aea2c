// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the entity base the stand-in's models share.
namespace Umbraco.Core.Models.EntityBase
{
    /// <summary>Anything the stand-in stores under an id.</summary>
    public interface IEntity
    {
        int Id { get; }
    }
}
