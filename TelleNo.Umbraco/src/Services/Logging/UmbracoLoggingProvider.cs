/*
 * Records log entries for the CMS. Each entry is formatted into a text block, added to the Umbraco
 * log, and optionally appended to a text file for the day. The constructor reads its flags and
 * names from the "umbracoLoggingProvider" entry of the services config section, and CreateLog
 * checks them on every call. Because all requests share the day's file, writes to it are
 * serialized by a static lock.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using belvoVel.Config;
using belvoVel.Services;
using belvoVel.Services.Logging;
using log4net;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web;
using umbraco.BusinessLogic;

namespace TelleNo.Umbraco.Services.Logging
{
    internal class UmbracoLoggingProvider : LoggingProvider
    {
        private  static IRelationService _rel = global::Umbraco.Core.ApplicationContext.Current.Services.RelationService;
        private static UmbracoHelper _umbracoHelper { get { return new UmbracoHelper(UmbracoContext.Current); } }
        // Requests share the daily file, so one writes to it at a time.
        private static readonly object _fileLock = new object();

        #region elvavelCommerce.Logging.LogProvider Default Constructor

        public UmbracoLoggingProvider() : base()
        {
            _log = LogManager.GetLogger("elvavelCommerceLogger");
            ServicesSection sc = ProviderUtils.GetServiceSection();
            // The settings entry is kept in ps because LogToFile reads LogFilePath from it on each
            // call; the other values are read once here.
            ps = sc.LoggingProviders["umbracoLoggingProvider"];

            _applicationName = ps.Parameters["ApplicationName"];
            _logToFile = ps.Parameters["LogToFile"].ParseInto<bool>();
            _logToService = ps.Parameters["LogToService"].ParseInto<bool>();
            _defaultLogType = ps.Parameters["DefaultLogTypeEnumValue"].ParseInto<int>();
            _isActive = ps.Parameters["isActive"].ParseInto<bool>();
        }

        #endregion

        #region elvavelCommerce.Logging.LogProvider Private Members

        private ILog _log;
        private ProviderSettings ps;
        private bool _logToFile;
        private bool _logToService;
        private string _applicationName;
        private int _defaultLogType;
        private bool _isActive;


        #endregion

        #region elvavelCommerce.Logging.LogProvider Implementation

        public override void CreateLog(string message, DateTime currentDate, string details, object source, string filePath, int logType)
        {
            string _message = GetLogMessage(message, currentDate, details, source);
            // A logType of -1 selects the configured DefaultLogTypeEnumValue; any other number is
            // cast to LogTypes as passed.
            if (logType == -1)
            {
                umbraco.BusinessLogic.Log.Add((LogTypes)_defaultLogType, 0, _message);
            }
            else
            {
                umbraco.BusinessLogic.Log.Add((LogTypes)logType, 0, _message);
            }
            // The CMS log entry is written whatever the flags say; the file and service steps
            // receive the raw parts rather than _message and check their own flags.
            LogToFile(message, currentDate, details, source, filePath);
            LogToService(message, currentDate, details, source);
        }

        #endregion

        #region elvavelCommerce.Logging.LogProvider Private Methods

        private void LogToFile(string message, DateTime currentDate, string details, object source, string filePath)
        {
            if (!_logToFile)
                return;

            // A path passed by the caller wins; a null or empty one falls back to the configured
            // LogFilePath.
            string path = string.IsNullOrEmpty(filePath)
                                      ? ps.Parameters["LogFilePath"]
                                      : filePath;

            if (string.IsNullOrWhiteSpace(path))
                return;

            StreamWriter _sw = null;

            lock (_fileLock)
            try
            {
                // Files go under a folder named after ApplicationName, named for the current day
                // in dd-MM-yy form. The day comes from DateTime.Now and not currentDate, so the
                // file is picked by when the write happens.
                path = Path.Combine(path, _applicationName);
                System.IO.Directory.CreateDirectory(path);
                string fileName = DateTime.Now.ToString("dd-MM-yy");
                string fullPath = Path.Combine(path, fileName + ".txt");
                // The first entry of a day creates the file; later entries are appended to it.
                if (!File.Exists(fullPath))
                {
                    _sw = File.CreateText(fullPath);
                }
                else
                {
                    _sw = File.AppendText(fullPath);
                }
                _sw.WriteLine(GetLogMessage(message, currentDate, details, source));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The writer is closed in finally even when WriteLine throws, so the file is
                // released before the lock is left.
                if (_sw != null)
                {
                    _sw.Close();
                    _sw = null;
                }
            }
        }

        private void LogToService(string message, DateTime currentDate, string details, object source)
        {
            if (!_logToService)
                return;

            throw new NotImplementedException();
        }

        /// <summary>
        /// Produces a multi-line block. Only the time of currentDate is shown, with no date. The
        /// Source line appears only when source is not null.
        /// </summary>
        private static string GetLogMessage(string message, DateTime currentDate, string details, object source)
        {
            StringBuilder _sb = new StringBuilder();
            System.Diagnostics.Trace.AutoFlush = true;
            _sb.AppendLine("Log Message")
                .AppendLine("-----------")
                .AppendLine(currentDate.ToLongTimeString())
                .AppendLine(message)
                .AppendLine("-----------------------")
                .AppendLine("Details:")
                .AppendLine(details);
            if (source != null)
            {
                _sb.Append("Source: ").AppendLine(source.ToString());
            }
            _sb.AppendLine("--------LOG END--------");
            return _sb.ToString();
        }

        #endregion
        
        public override bool IsActive
        {
            get
            {
                // The value comes from the isActive parameter read in the constructor.
                return this._isActive;
            }
            set
            {
            }
        }

    }
}
