// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: Umbraco's legacy log, which the stand-in keeps as a text
// file, site/App_Data/Logs/umbraco-log.txt, one entry per Add: time, type, node id, comment.
using System;
using System.Globalization;
using System.IO;
using Umbraco.Core;

namespace umbraco.BusinessLogic
{
    public enum LogTypes
    {
        New,
        Error,
        Debug,
        Notify,
        Save,
        Delete,
        Open,
        Publish,
        UnPublish,
        Move,
        Copy,
        Login,
        Logout,
        LoginFailure,
        System,
        Custom
    }

    public class Log
    {
        public const string LogFile = "~/App_Data/Logs/umbraco-log.txt";

        private static readonly object Sync = new object();

        /// <summary>Appends an entry; a type number outside LogTypes is written as the number.</summary>
        public static void Add(LogTypes type, int nodeId, string comment)
        {
            var path = ContentStore.MapPath(LogFile);
            var entry = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}",
                DateTime.Now, type, nodeId, comment, Environment.NewLine);
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, entry);
            }
        }
    }
}
