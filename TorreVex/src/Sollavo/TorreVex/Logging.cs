/*
 * Wraps an NSpring logger that writes to the Windows event log under a given log name, and
 * swallows any failure while logging or closing. The constructor builds the logger through
 * createLogger, which makes the event logger at most once per instance, opens it and writes a
 * start message. RefreshLoggers calls createLogger again and keeps the current logger when null
 * comes back, then sets levels to All. Close writes a stop message and closes the logger.
 */
using System;
using System.Diagnostics;
using NSpring.Logging;
using NSpring.Logging.Loggers;

namespace Sollavo.TorreVex
{
    public class Logging
    {
        private Logger m_logger;
        private string m_logName = string.Empty;
        /// <summary>
        /// Set once the event logger has been made, so later createLogger calls skip making
        /// another.
        /// </summary>
        private bool m_eventLoggerCreated = false;

        private EventLog m_log = new EventLog();

        #region Construction

        public Logging(string logName)
        {
            this.m_logName = logName;
            // An exception from createLogger leaves the constructor as an ApplicationException.
            this.m_logger = createLogger();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Every level passes, so all messages reach the event log.
        /// </summary>
        private Level LogEventLogLevel
        {
            get { return NSpring.Logging.Level.All; }
        }

        public bool LoggingEnabled
        {
            get { return this.m_logger != null; }
        }

        #endregion

        #region Public Methods

        public void Log(string message)
        {
            this.Log(message, Level.Info);
        }

        /// <summary>
        /// Does nothing when no logger exists, and swallows any exception so a logging call never
        /// throws to the caller.
        /// </summary>
        public void Log(string message, NSpring.Logging.Level logLevel)
        {
            try
            {
                if (this.m_logger != null)
                {
                    this.m_logger.Log(logLevel, message);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Log(Exception ex)
        {
            try
            {
                if (this.m_logger != null)
                {
                    this.m_logger.Log(ex);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            try
            {
                if (this.m_logger != null)
                {
                    // The stop message is written before Close, while the logger is still open.
                    this.m_logger.Log("Server Stopped");
                    this.m_logger.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void RefreshLoggers()
        {
            // createLogger returns null once a logger was made, so the existing logger is kept.
            this.m_logger = this.createLogger() ?? this.m_logger;

            // Sets logger settings.
            if (this.m_logger != null)
            {
                // A composite logger has the level set on each child, while a single logger is
                // changed only if it is a Windows event logger.
                CompositeLogger compositeLogger = this.m_logger as CompositeLogger;

                if (compositeLogger != null)
                {
                    foreach (Logger logger in compositeLogger.Children)
                    {
                        logger.Level = this.LogEventLogLevel;
                    }
                }
                else
                {
                    if (this.m_logger is WindowsEventLogger)
                    {
                        this.m_logger.Level = this.LogEventLogLevel;
                    }
                }
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns an opened logger only on the first call made while no logger is held, and null
        /// on every other call. For example, the constructor's call creates, opens and returns the
        /// event logger, while a later RefreshLoggers call finds the flag set and gets null.
        /// </summary>
        protected virtual Logger createLogger()
        {
            Logger logger = null;

            try
            {
                WindowsEventLogger eventLogger = null;

                if (!this.m_eventLoggerCreated)
                {
                    eventLogger = Logger.CreateWindowsEventLogger(this.m_logName);
                    // With buffering off, each entry is written right away.
                    eventLogger.IsBufferingEnabled = false;
                    eventLogger.Level = this.LogEventLogLevel;
                    this.m_eventLoggerCreated = true;
                }

                // A logger that is already held is never replaced.
                if (this.m_logger == null)
                {
                    if (eventLogger != null)
                    {
                        logger = eventLogger;
                    }

                    if (logger != null)
                    {
                        logger.Open();
                        logger.Log("Application Started");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in Open or the first write, is rethrown with the
                // original kept as the inner exception.
                throw new ApplicationException("Failed to create logger ", ex);
            }

            return logger;
        }

        #endregion
    }
}
