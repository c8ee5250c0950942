/*
 * Writes the application log through log4net to one size-rolled file in the shared data folder.
 * Configuration is lazy. The first call to any logging helper goes through Logger, which runs
 * Configure once under a lock. Later calls go straight to the logger.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Json;
using System;
using System.IO;

namespace OBSCURAS.Log
{
    /// <summary>
    /// Application log: a rolling file in the data folder, its backup count from ProcSetting.
    /// </summary>
    public static class Loggg
    {
        /// <summary>Path of the log file.</summary>
        public static readonly string LogFilePath = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "Log", "OBSCURAS.log");

        private static readonly ILog _log = LogManager.GetLogger(typeof(Loggg));
        private static readonly object _lock = new object();
        private static bool _configured;

        private static ILog Logger
        {
            get
            {
                // This is a fast check without the lock. Configure checks the flag again inside
                // the lock, so two threads racing here still configure only once.
                if (!_configured)
                {
                    Configure();
                }
                return _log;
            }
        }

        private static void Configure()
        {
            lock (_lock)
            {
                if (_configured)
                {
                    return;
                }
                // The flag is set before the work is done. A log call made on the same thread
                // while configuring re-enters the lock, sees the flag set and returns instead of
                // recursing.
                _configured = true;
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                int backups;
                try
                {
                    backups = ProcSettingJson.GetProcSettingRoot().ProcSetting.MaxSizeRollBackups;
                }
                catch (Exception)
                {
                    // If the process settings cannot be read, the backup count falls back to the
                    // application setting.
                    backups = Properties.Settings.Default.MaxSizeRollBackups;
                }
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                // The file rolls by size: at 10MB a numbered backup is made, keeping at most the
                // configured number of backups. MinimalLock opens the file only for each write.
                var appender = new RollingFileAppender
                {
                    File = LogFilePath,
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = backups,
                    MaximumFileSize = "10MB",
                    StaticLogFileName = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout,
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(LogManager.GetRepository(typeof(Loggg).Assembly), appender);
            }
        }

        public static void Info(string message) => Logger.Info(message);

        public static void Debug(string message) => Logger.Debug(message);

        public static void Error(string message) => Logger.Error(message);

        public static void ExceptionError(string message, Exception ex) => Logger.Error(message, ex);
    }
}
