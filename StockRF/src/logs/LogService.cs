/*
 * Configures NLog with a single file target and exposes it through ILogService. Initialize must
 * run first: it builds the rule shared by every logger, covering Info through Fatal, and replaces
 * the global LogManager configuration. SetLogLevel then moves that rule's lower bound while
 * keeping Fatal as the top, and does nothing if called before Initialize.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace com.jallarel.dotnet.stocksrf.logs
{
    /// <summary>
    /// NLog wrapper writing one "*.log" file a day in the documents folder, where the log-send page
    /// looks for them.
    /// </summary>
    public class LogService : ILogService
    {
        /// <summary>
        /// The names match NLog level names, so level.ToString() can go straight to
        /// LogLevel.FromString.
        /// </summary>
        public enum TraceLevels { Error, Warn, Info, Debug, Trace }

        protected Logger _Logger = LogManager.GetLogger("StockRF");
        protected LoggingRule _Rule;

        public virtual void Initialize(Assembly assembly)
        {
            var target = new FileTarget("file")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), assembly.GetName().Name + "_${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            var config = new LoggingConfiguration();
            _Rule = new LoggingRule("*", LogLevel.Info, LogLevel.Fatal, target);
            config.LoggingRules.Add(_Rule);
            // Also serves the classes that ask NLog for their logger directly.
            LogManager.Configuration = config;
        }

        public virtual void SetLogLevel(string traceLevel)
        {
            // Parsing ignores case: "debug" becomes Debug and enables Debug through Fatal, while
            // an unknown name returns early.
            if (_Rule == null || !Enum.TryParse(traceLevel, true, out TraceLevels level))
                return;
            _Rule.SetLoggingLevels(LogLevel.FromString(level.ToString()), LogLevel.Fatal);
            // Makes loggers that already exist pick up the new level.
            LogManager.ReconfigExistingLoggers();
        }

        public virtual void Error(string message) => _Logger.Error(message);

        public virtual void Error(Exception exception, string message) => _Logger.Error(exception, message);

        public virtual void Info(string message) => _Logger.Info(message);

        public virtual void Warn(string message) => _Logger.Warn(message);

        public virtual void Trace(string message) => _Logger.Trace(message);

        public virtual void Flush() => LogManager.Flush();
    }
}
