/*
 * Provider-model contract a logging backend implements: writing one log entry and exposing a
 * settable IsActive flag.
 */
using System;
using System.Configuration.Provider;

namespace belvoVel.Services.Logging
{
    public abstract class LoggingProvider : ProviderBase
    {

        public abstract void CreateLog(string message, DateTime currentDate, string details, Object source, string filePath, int logType);

        public abstract Boolean IsActive { get; set; }
    }
}
