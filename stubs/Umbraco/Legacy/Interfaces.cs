// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: Umbraco's legacy interfaces.
namespace umbraco.interfaces
{
    /// <summary>A back-office action a node menu offers.</summary>
    public interface IAction
    {
        string Alias { get; }
        string Icon { get; }
    }

    /// <summary>Legacy marker of start-up handlers. The stand-in's start creates IApplicationEventHandler types only.</summary>
    public interface IApplicationStartupHandler
    {
    }

    public interface IProperty
    {
        string Alias { get; }
        string Value { get; }
    }
}
