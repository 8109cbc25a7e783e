/*
 * Wraps an NLog logger named after a given type and forwards messages at Error, Info, Warn, Debug
 * and Trace level, each only when that level is enabled. The Error overloads add the calling
 * member name and line number from the caller attributes and the type's full name. The exception
 * overload also adds the exception text. The Func<string> overloads build their text only after
 * the level check passes, so costly messages are skipped when the level is off. A static method
 * switches Trace on or off for every rule of the current NLog configuration.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace PrideNix.DesktopApp.Core.Logging
{
    public class Logger
    {
        private NLog.Logger _logger;
        Type type;
        public Logger(Type type)
        {
            this.type = type;

            // The logger is named by the short type name, so types with the same Name in different
            // namespaces share one NLog logger; the Error text adds type.FullName to tell them
            // apart.
            _logger = LogManager.GetLogger(type.Name);
        }

        /// <summary>
        /// Changes each rule in place, then reconfigures existing loggers. Without that call,
        /// loggers already handed out would keep their old level filter.
        /// </summary>
        public static void EnableTraceForAllRules(bool enable = true)
        {
            foreach(var r in LogManager.Configuration.LoggingRules)
            {
                if(enable)
                {
                    r.EnableLoggingForLevel(LogLevel.Trace);
                }
                else
                {
                    r.DisableLoggingForLevel(LogLevel.Trace);
                }
            }

            LogManager.ReconfigExistingLoggers();
        }

        public void Error(Exception ex, string message = null, [CallerMemberName]string method = null, [CallerLineNumber] int lineNumber = 0)
        {
            if (_logger.IsErrorEnabled)
            {
                if (message != null)
                {
                    _logger.Error(ex, $"{message} on {method}, line: {lineNumber}, class: {type.FullName}, exception: {ex.ToString()}");
                }
                else
                {
                    _logger.Error(ex, $"Error reported on {method}, line: {lineNumber}, class: {type.FullName}, exception: {ex.ToString()}");
                }
            }
        }

        public void Error(string message, [CallerMemberName]string method = null, [CallerLineNumber] int lineNumber = 0)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error($"{message} on {method}, line: {lineNumber}, class: {type.FullName}");
            }
        }

        /// <summary>
        /// fMessage is invoked only when Error is enabled, and once per call.
        /// </summary>
        public void Error(Func<string> fMessage, [CallerMemberName]string method = null, [CallerLineNumber] int lineNumber = 0)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error($"{fMessage()} on {method}, line: {lineNumber}, class: {type.FullName}");
            }
        }
        
        /// <summary>
        /// Unlike Error, these overloads add no caller, line or class details.
        /// </summary>
        public void Info(string message)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(message);
            }
        }

        public void Info(Func<string> fMessage)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(fMessage());
            }
        }

        public void Warn(string message)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(message);
            }
        }

        public void Warn(Func<string> fMessage)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(fMessage());
            }
        }

        public void Debug(string message)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(message);
            }
        }

        public void Debug(Func<string> fMessage)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(fMessage());
            }
        }

        public void Trace(string message)
        {
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(message);
            }
        }

        public void Trace(Func<string> fMessage)
        {
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(fMessage());
            }
        }
    }
}
