/*
 * Wraps log4net behind static methods. The static constructor loads log4net.config from the
 * assembly directory once, before any member runs. Debug and Error go to loggers named "Debug" and
 * "Error", while Fatal, Info and Warn share the "Info" logger, and each method checks that level's
 * enabled flag before writing.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace NorreNex
{
    /// <summary>
    /// this is a log4net helper class
    /// </summary>
    public class LogHelper
    {
        #region Constructor
        /// <summary>
        /// Runs once before the first use of any member, so GetLog also returns loggers that use
        /// this configuration.
        /// </summary>
        static LogHelper()
        {
            //To make a config for ourself
            XmlConfigurator.Configure(new FileInfo(SysUtils.AssemblyDirectory+"\\"+"log4net.config"));
        }

        /// <summary>
        /// Get ILog object by string name
        /// </summary>
        /// <param name="logName"></param>
        /// <returns></returns>
        public static ILog GetLog(string logName)
        {
            // Returns the named logger; log4net hands back the same logger for the same name.
            return LogManager.GetLogger(logName);
        }

        #endregion Constructor
       
        #region Interface: Debug / Error / Fatal / Info / Warn
        /// <summary>
        /// Fatal, Info and Warn all use this logger, so one config entry sets their levels
        /// together.
        /// </summary>
        private const string DefaultName = "Info";

        private const string SError = "Error";
        private const string SDebug = "Debug";

        public static void Debug(string message)
        {
            // The enabled check skips the call when the config turns this level off for the
            // logger.
            ILog log = LogManager.GetLogger(SDebug);
            if (log.IsDebugEnabled == true)
            {
                log.Debug(message);
            }
        }

        public static void Debug(string message, Exception ex)
        {
            ILog log = LogManager.GetLogger(SDebug);
            if (log.IsDebugEnabled == true)
            {
                log.Debug(message, ex);
            }
        }

        public static void Error(string message)
        {
            ILog log = LogManager.GetLogger(SError);
            if (log.IsErrorEnabled == true)
            {
                log.Error(message);
            }
        }

        /// <summary>
        /// This overload passes the exception to log4net so its details are written along with the
        /// message.
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            ILog log = LogManager.GetLogger(SError);
            if (log.IsErrorEnabled == true)
            {
                log.Error(message, ex);
            }
        }

        public static void Fatal(string message)
        {
            ILog log = LogManager.GetLogger(DefaultName);
            if (log.IsFatalEnabled == true)
            {
                log.Fatal(message);
            }
        }

        public static void Info(string message)
        {
            ILog log = LogManager.GetLogger(DefaultName);
            if (log.IsInfoEnabled == true)
            {
                log.Info(message);
            }
        }

        public static void Warn(string message)
        {
            ILog log = LogManager.GetLogger(DefaultName);
            if (log.IsWarnEnabled == true)
            {
                log.Warn(message);
            }
        }
        #endregion Interface: Debug / Error / Fatal / Info / Warn
    }
}
