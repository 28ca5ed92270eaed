/*
 * Wraps log4net behind the program's own ILog interface. GetLogger hands out a Logger that
 * forwards every call to a log4net logger for the given type. Configure sets up a log4net
 * repository from a file or from inline XML, and is meant to run once at startup, before logging
 * output matters.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SolvaTra.Common.Logging
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            // Each call builds a new wrapper. log4net returns the same underlying logger for the
            // same type, so all wrappers for one type share its level and appenders.
            return new Logger(log4net.LogManager.GetLogger(type));
        }

        /// <summary>
        /// Configures log4net from the file configFileName next to the program when there is one,
        /// otherwise from defaultConfigXml (a log4net element).
        /// </summary>
        public static void Configure(string configFileName, string defaultConfigXml, bool watch, object repositoryAssembly)
        {
            // A repositoryAssembly that is null or not an Assembly falls back to the assembly of
            // the code that called Configure.
            var repository = log4net.LogManager.GetRepository((repositoryAssembly as Assembly) ?? Assembly.GetCallingAssembly());
            // The file is looked up in the application base directory, not the current working
            // directory.
            var configFile = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFileName));
            if (configFile.Exists)
            {
                if (watch)
                {
                    // ConfigureAndWatch reloads the configuration whenever the file changes on
                    // disk.
                    log4net.Config.XmlConfigurator.ConfigureAndWatch(repository, configFile);
                }
                else
                {
                    log4net.Config.XmlConfigurator.Configure(repository, configFile);
                }

                // When the file exists, defaultConfigXml is never parsed, so a malformed default
                // cannot fail here.
                return;
            }

            var document = new XmlDocument();
            // LoadXml throws XmlException if defaultConfigXml is not well-formed. This is only
            // reached when the file is missing.
            document.LoadXml(defaultConfigXml);
            log4net.Config.XmlConfigurator.Configure(repository, document.DocumentElement);
        }

        /// <summary>
        /// Adapter that passes each call straight to the wrapped log4net logger, with no filtering
        /// or formatting of its own.
        /// </summary>
        private sealed class Logger : ILog
        {
            private readonly log4net.ILog _log;

            public Logger(log4net.ILog log)
            {
                _log = log;
            }

            public bool IsDebugEnabled
            {
                get { return _log.IsDebugEnabled; }
            }

            public void Debug(object message) { _log.Debug(message); }
            public void Debug(object message, Exception exception) { _log.Debug(message, exception); }
            public void DebugFormat(string format, params object[] args) { _log.DebugFormat(format, args); }

            public void Info(object message) { _log.Info(message); }
            public void Info(object message, Exception exception) { _log.Info(message, exception); }
            public void InfoFormat(string format, params object[] args) { _log.InfoFormat(format, args); }

            public void Warn(object message) { _log.Warn(message); }
            public void Warn(object message, Exception exception) { _log.Warn(message, exception); }
            public void WarnFormat(string format, params object[] args) { _log.WarnFormat(format, args); }

            public void Error(object message) { _log.Error(message); }
            public void Error(object message, Exception exception) { _log.Error(message, exception); }
            public void ErrorFormat(string format, params object[] args) { _log.ErrorFormat(format, args); }
        }
    }
}
