using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Renvarel.IO;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Renvarel.Logging
{
    /// <summary>
    /// Static logger object to keep track of Event Log activity.
    /// </summary>
    public static class EventLog
    {
        /// <summary>
        /// Every entry goes through this one logger, whatever type made the call; the calling type
        /// is written into the message text instead.
        /// </summary>
        private static readonly Logger _eventLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This target is shared by every Initialize call, so listeners registered before a
        /// reconfiguration still receive entries afterwards.
        /// </summary>
        private static readonly ObservableTarget _observableTarget = new ObservableTarget();

        #region Configuration

        /// <summary>
        /// Initializes the Event Log with default location and logging verbosity
        /// </summary>
        [Obsolete]
        public static void Initialize()
        {
            // The folder may not exist yet, so it is not passed where it could be taken as a version.
            Initialize(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), // C:\users\public\documents
                    "RENVAREL",
                    "Logs"),
                Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ??
                Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString());
        }

        /// <summary>
        /// Initializes the Event Log with a define Application Version. If the supplied argument is a valid Directory path, it will be used for logging.
        /// </summary>
        /// <param name="applicationVersion"><see cref="System.Version.ToString"/> from consumer</param>
        public static void Initialize(string applicationVersion)
        {
            // Directory path and application versionc combined argument
            if (FileHelpers.IsValidDirectoryPath(applicationVersion))
            {
                // An argument that names an existing directory is taken as the log folder. The
                // version then comes from the entry assembly, or from this assembly when there is
                // no entry assembly.
                var logDir = applicationVersion;
                var appVersion = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ??
                                 Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();

                Initialize(logDir, appVersion);
                return;
            }

            // Application version only
            Initialize(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), // C:\users\public\documents
                    "RENVAREL",
                    "Logs"),
                applicationVersion);
        }

        /// <summary>
        /// Initializes the Event Log with a specific log output directory and application version
        /// </summary>
        /// <param name="logDir">Directory path where log files should be stored</param>
        /// <param name="applicationVersion"><see cref="Version.ToString()"/> from consumer</param>
        public static void Initialize(string logDir, string applicationVersion)
        {
            Initialize(logDir, applicationVersion, LogLevel.Trace);
        }

        /// <summary>
        /// Initializes the Event Log with a specific log output directory, log level, and application version
        /// </summary>
        /// <param name="logDir">Directory path where log files should be stored</param>
        /// <param name="applicationVersion"><see cref="System.Version.ToString"/> from consumer</param>
        /// <param name="logLevel">Maximum verbosity from <see cref="LogLevel"/></param>
        public static void Initialize(string logDir, string applicationVersion, LogLevel logLevel)
        {
            // The trace file rolls into TraceLog.{#}.txt once it grows past 1,048,576 bytes (1
            // MiB). At most 1000 archives are kept, so about 1 GB of history at most.
            var config = new LoggingConfiguration();

            // The header starts every new log file, including each file begun after archiving;
            // NLog fills in the date when the file is written.
            var headerContents = "\r\n\r\nEvent Log initialized ${date:format=MM/dd/yyyy HH\\:mm\\:ss}" + "\r\n" +
                                 "Version: " + applicationVersion + "\r\n" +
                                 "LogLevel: " + logLevel + "\r\n" +
                                 "-------------------------------------------------------------------------------";

            // File Logging
            var fileTarget = new FileTarget
            {
                Header = headerContents,
                Layout = "${longdate}\t${level}\t${message}\r\n",
                FileName = logDir + "/TraceLog.txt",
                ArchiveFileName = logDir + "/TraceLog.{#}.txt",
                MaxArchiveFiles = 1000,
                ArchiveAboveSize = 1048576,
                KeepFileOpen = false,
                Encoding = Encoding.Unicode
            };

            // Both targets are async, so file writes and listener callbacks run off the calling
            // thread and may happen after the log call returns.
            var asyncFileWrapper = new AsyncTargetWrapper(fileTarget);
            var asyncCallbackWrapper = new AsyncTargetWrapper(_observableTarget);

            config.AddTarget("TraceEventLog", asyncFileWrapper);
            config.AddTarget("ObservableEventLog", asyncCallbackWrapper);

            // logLevel is the minimum for both rules, so entries below it reach neither the file
            // nor the listeners.
            config.LoggingRules.Add(new LoggingRule("*", logLevel, asyncFileWrapper));
            config.LoggingRules.Add(new LoggingRule("*", logLevel, asyncCallbackWrapper));

            // Apply config
            InitializeConfig(config);
        }

        /// <summary>
        /// Initializes the Event Log with a specific log configuration
        /// </summary>
        /// <param name="config"><see cref="LoggingConfiguration">configuration options specific to log formatting</see></param>
        public static void InitializeConfig(LoggingConfiguration config)
        {
            // This replaces the whole NLog configuration for the process, dropping any targets and
            // rules that were set elsewhere.
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Adds a logging callback
        /// </summary>
        /// <param name="listener"></param>
        public static void RegisterListener(Action<LogEventInfo> listener)
        {
            // There is no way to remove a listener; it stays registered for the life of the
            // process.
            _observableTarget.Subscribe(listener);
        }

        #endregion

        #region Accessor Methods

        /// <summary>
        /// Log within the Trace level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogTrace(string message = "", params object[] args)
        {
            // Frame 1 is the caller of this method, so the message gets a prefix such as
            // "Reader.Load    text".
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            // ReflectedType can be null, for example for dynamic methods. In that case only the
            // method name is used, and the message is logged without args.
            if (sender != null)
            {
                _eventLogger.Trace($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Trace($"{methodInfo.Name}    {message}");
        }

        /// <summary>
        /// Log within the Debug level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogDebug(string message, params object[] args)
        {
            // Same caller lookup as LogTrace.
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            if (sender != null)
            {
                _eventLogger.Debug($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Debug($"{methodInfo.Name}    {message}");
        }

        /// <summary>
        /// Log within the Info level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogInfo(string message, params object[] args)
        {
            // Same caller lookup as LogTrace.
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            if (sender != null)
            {
                _eventLogger.Info($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Info($"{methodInfo.Name}    {message}");
        }

        /// <summary>
        /// Log within the Warning level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogWarn(string message, params object[] args)
        {
            // Same caller lookup as LogTrace.
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            if (sender != null)
            {
                _eventLogger.Warn($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Warn($"{methodInfo.Name}    {message}");
        }

        /// <summary>
        /// Log within the Error level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogError(string message, params object[] args)
        {
            // Same caller lookup as LogTrace.
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            if (sender != null)
            {
                _eventLogger.Error($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Error($"{methodInfo.Name}    {message}");
        }

        /// <summary>
        /// Log within the Fatal level
        /// </summary>
        /// <param name="message">Optional String additional information to be logged.</param>
        /// <param name="args">Optional args to pass to module for logging during procedure execution.</param>
        public static void LogFatal(string message, params object[] args)
        {
            // Same caller lookup as LogTrace.
            var stackFrame = new StackFrame(1);
            var methodInfo = stackFrame.GetMethod();
            var sender = methodInfo.ReflectedType?.Name;

            if (sender != null)
            {
                _eventLogger.Fatal($"{sender}.{methodInfo.Name}    {message}", args);
                return;
            }

            _eventLogger.Fatal($"{methodInfo.Name}    {message}");
        }

        #endregion
    }
}
