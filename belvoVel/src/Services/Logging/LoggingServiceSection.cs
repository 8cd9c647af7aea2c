/*
 * Binds the logging options of a configuration section. These are an application name, a switch
 * and path for writing to a file, and a switch with a domain, route and HTTP method for sending
 * logs to a remote service. Each property reads and writes the base element collection by its
 * attribute name. The attribute name in each ConfigurationProperty and in its accessors must
 * therefore match exactly.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;

namespace belvoVel.Services.Logging
{
    /// <remarks>
    /// Implement support for logging to file, log to a logging Service through API
    /// </remarks>
    class LoggingServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("applicationName", DefaultValue="BaldrLogging", IsRequired=true)]
        public string ApplicationName
        {
            get { return (string)base["applicationName"]; }
            set { base["applicationName"] = value; }
        }

        [ConfigurationProperty("logToFile", DefaultValue = false, IsRequired=true)]
        public bool LogToFile
        {
            get { return (bool)base["logToFile"]; }
            set { base["logToFile"] = value; }
        }

        [ConfigurationProperty("logFilePath", IsRequired=false)]
        public string LogFilePath
        {
            get { return (string)base["logFilePath"]; }
            set { base["logFilePath"] = value; }
        }

        [ConfigurationProperty("logToService", DefaultValue = false, IsRequired=true)]
        public bool LogToService
        {
            get { return (bool)base["logToService"]; }
            set { base["logToService"] = value; }
        }

        /// <summary>
        /// The domain and route are separate values, and nothing in this section joins them into
        /// one address.
        /// </summary>
        [ConfigurationProperty("logServiceDomain", IsRequired = false)]
        public string LogServiceDomain
        {
            get { return (string)base["logServiceDomain"]; }
            set { base["logServiceDomain"] = value; }
        }

        [ConfigurationProperty("logServiceRoute", IsRequired = false)]
        public string LogServiceRoute
        {
            get { return (string)base["logServiceRoute"]; }
            set { base["logServiceRoute"] = value; }
        }

        [ConfigurationProperty("logServiceMethod", DefaultValue = "PUT", IsRequired = false)]
        public string LogServiceMethod
        {
            // The value is upper-cased on every read, so "put" in the config comes back as "PUT".
            // When the attribute is absent, the default is already PUT.
            get { return ((string)base["logServiceMethod"]).ToUpper(); }
            set { base["logServiceMethod"] = value; }
        }

    }
}
