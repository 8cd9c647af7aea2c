// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the menu actions the plug-in's tree offers.
using umbraco.interfaces;

namespace umbraco.BusinessLogic.Actions
{
    public class ActionNew : IAction
    {
        public static ActionNew Instance { get; } = new ActionNew();
        public string Alias { get { return "create"; } }
        public string Icon { get { return "add"; } }
    }

    public class ActionDelete : IAction
    {
        public static ActionDelete Instance { get; } = new ActionDelete();
        public string Alias { get { return "delete"; } }
        public string Icon { get { return "delete"; } }
    }

    public class ActionMove : IAction
    {
        public static ActionMove Instance { get; } = new ActionMove();
        public string Alias { get { return "move"; } }
        public string Icon { get { return "enter"; } }
    }

    public class ActionCopy : IAction
    {
        public static ActionCopy Instance { get; } = new ActionCopy();
        public string Alias { get { return "copy"; } }
        public string Icon { get { return "documents"; } }
    }
}
