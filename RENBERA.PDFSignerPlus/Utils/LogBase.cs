using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;

namespace RENBERA.PDFSignerPlus.Utils
{
    /// <summary>
    /// Společný základ logů aplikace (log4net, konfigurace v kódu).
    /// Každý log píše do vlastního souboru v %LOCALAPPDATA%\Renbera\PDFSigner+\log\
    /// </summary>
    public abstract class LogBase
    {
        static readonly object _lock = new object();
        readonly ILog _log;

        protected LogBase(string name)
        {
            // The log4net hierarchy is shared by all logs, and several Get() calls may run at
            // once, so setup is serialised.
            lock (_lock)
            {
                var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogBase).Assembly);
                var logger = (Logger)hierarchy.GetLogger(name);
                // Appenders are attached only once per logger name. Constructing again reuses them
                // instead of writing every line twice.
                if (logger.Appenders.Count == 0)
                {
                    var layout = new PatternLayout("%date [%thread] %-5level - %message%newline%exception");
                    layout.ActivateOptions();
                    // Size rolling allows 5 MB per file plus 5 backups, so each log takes at most
                    // about 30 MB. MinimalLock opens the file only per write, so the window and an
                    // archService process can both write to it.
                    var appender = new RollingFileAppender()
                    {
                        Name = name,
                        File = Path.Combine(Get_LogFolder(), name + ".log"),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaximumFileSize = "5MB",
                        MaxSizeRollBackups = 5,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = layout
                    };
                    appender.ActivateOptions();
                    logger.AddAppender(appender);
                    // With Additivity off, these messages stay out of the root logger's appenders.
                    logger.Additivity = false;
                    logger.Level = Level.All;
                    // Set here because all configuration is done in this code, not by a
                    // configurator.
                    hierarchy.Configured = true;
                }
                _log = LogManager.GetLogger(typeof(LogBase).Assembly, name);
            }
        }

        public static string Get_LogFolder()
        {
            return Helper_Paths.Get_AppDataPath("log");
        }

        public void LogDebug(string message, Exception ex = null) { _log.Debug(message, ex); }
        public void LogInfo(string message, Exception ex = null) { _log.Info(message, ex); }
        public void LogWarning(string message, Exception ex = null) { _log.Warn(message, ex); }
        public void LogError(string message, Exception ex = null) { _log.Error(message, ex); }
        /// <summary>
        /// ex must not be null, because its Message is read.
        /// </summary>
        public void LogError(Exception ex) { _log.Error(ex.Message, ex); }
        public void LogFatal(string message, Exception ex = null) { _log.Fatal(message, ex); }
    }

    /// <summary>
    /// Hlavní log aplikace (chyby)
    /// </summary>
    public class LogGlobal : LogBase
    {
        static readonly Lazy<LogGlobal> _instance = new Lazy<LogGlobal>(() => new LogGlobal());
        LogGlobal() : base("global") { }
        public static LogGlobal Get() { return _instance.Value; }
    }

    /// <summary>
    /// Log událostí aplikace (začátek a konec podepisování)
    /// </summary>
    public class LogAppEvents : LogBase
    {
        static readonly Lazy<LogAppEvents> _instance = new Lazy<LogAppEvents>(() => new LogAppEvents());
        LogAppEvents() : base("appEvents") { }
        public static LogAppEvents Get() { return _instance.Value; }
    }

    /// <summary>
    /// Log služby dlouhodobé archivace (LT)
    /// </summary>
    public class LogServiceLT : LogBase
    {
        static readonly Lazy<LogServiceLT> _instance = new Lazy<LogServiceLT>(() => new LogServiceLT());
        LogServiceLT() : base("serviceLT") { }
        public static LogServiceLT Get() { return _instance.Value; }
    }
}
