using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Caldera.ShellHandler;
using NSpring.Logging;
using NSpring.Logging.EventFormatters;
using NSpring.Logging.Loggers;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// This class is used to create and manage the desktop application's logging functionality
    /// </summary>
    public class RtdLogging
    {
        #region Fields

        /// <summary>
        /// File name pattern for log file
        /// </summary>
        private const string LOG_FILE_NAME = "ApplicationLog_{yyyy}{woy}.txt";

        /// <summary>
        /// Logger instance
        /// </summary>
        private Logger m_logger = null;
        
        /// <summary>
        /// Switch to indicate whether a file logger has been created or not
        /// </summary>
        private bool m_fileLoggerCreated = false;

        /// <summary>
        /// Switch to indicate whether a Windows Event logger has been created or not
        /// </summary>
        private bool m_eventLoggerCreated = false;


        /// <summary>
        /// Directory name for the log file. This will be a subdirectory of the user's home profile
        /// </summary>
        private const string LOG_FILE_DIR = "MITEZA Securities Finance Toolkit";

        /// <summary>
        /// Key of the context property that UserLogPattern prints between brackets; Log sets it on
        /// every call, so the two must keep the same name.
        /// </summary>
        private const string PROPERTY_APP_NAME = "appName";

        private System.Diagnostics.EventLog m_log = new System.Diagnostics.EventLog();

        #endregion
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RtdLogging(string applicationName) : this(applicationName, LOG_FILE_DIR)
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="logDirectoryName">Directory for the log file under the user's home profile</param>
        public RtdLogging(string applicationName, string logDirectoryName) : this(applicationName, false, null, false, null, logDirectoryName)
        {
           
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <param name="serverLogFileEnabled">Server is enabled to log a file or not</param>
        /// <param name="serverLogFileLevel">Server's log level</param>
        /// <param name="serverEventLogEnabled">Server is enabled to write to the Windows Event Log or not</param>
        /// <param name="serverEventLogLevel">Server's log level</param>
        /// <param name="logDirectoryName">Directory for the log file under the user's home profile</param>
        public RtdLogging(string applicationName, bool serverLogFileEnabled, string serverLogFileLevel, bool serverEventLogEnabled, string serverEventLogLevel, 
                                string logDirectoryName)
        {
            this.ServerLogFileEnabled = serverLogFileEnabled;
            this.ServerLogFileLevel = serverLogFileLevel;
            this.ServerEventLogEnabled = serverEventLogEnabled;
            this.ServerEventLogLevel = serverEventLogLevel;
            this.LogDirectoryName = logDirectoryName;
            this.ApplicationName = applicationName;

            // createLogger runs while m_logger is still null, so this builds a fresh logger from
            // the file and event settings. An ApplicationException from createLogger escapes the
            // constructor.
            m_logger = createLogger();
            if (m_logger != null)
            {
                // Context must be enabled for the {property(appName)} token in the pattern to be
                // filled from Context.CurrentContext.
                m_logger.IsContextEnabled = true;
                LogMessage(this, "-----------------------Logging Started-----------------------------");
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Pattern for logging
        /// </summary>
        private string UserLogPattern
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                // Gives a line like "{timestamp} [INFO] [{property(appName)}] {message}". Empty
                // separator and no label leave only the value inside the brackets.
                builder.Append("{timestamp} [{levelName:case=upper}] [");
               
                addPropertyText(builder, PROPERTY_APP_NAME, "", false);

                builder.Append("] {message}");

                return builder.ToString();
            }
        }

        /// <summary>
        /// Append a property formatting code to a StringBuilder
        /// </summary>
        /// <param name="builder">StringBuilder to append to</param>
        /// <param name="propertyName">Name of the property to format</param>
        /// <param name="separator">Text to put between sections of the log</param>
        /// <param name="showPropertyName">True to show the property name, false to hide</param>
        private void addPropertyText(StringBuilder builder, string propertyName, string separator, bool showPropertyName)
        {
            builder.Append(separator);

            if (showPropertyName)
            {
                builder.Append(propertyName);
                builder.Append(": ");
            }

            builder.Append("{property(");
            builder.Append(propertyName);
            builder.Append(")}");
        }

        /// <summary>
        /// Get the lowest log level defined either on the server or on the local machine for file logging
        /// </summary>
        private Level LogFileLevel
        {
            get
            {
                // Initialize to a valid value
                Level level = Level.Exception;
                // The default Exception level holds whenever neither source is enabled with a
                // non-blank level, or when Level.GetLevel throws.
                try
                {
                    // Get the log level from the server
                    // If it's not null or "", get the level value from the server
                    if ((ServerLogFileEnabled == true) && (ServerLogFileLevel != null) && (ServerLogFileLevel.Trim().Length > 0))
                    {
                        // When the server level is set, it replaces the default completely, even
                        // if it is higher than Exception.
                        level = Level.GetLevel(ServerLogFileLevel);
                    }
                    // The local setting can only lower the level. For example, a server WARN with
                    // a local DEBUG gives DEBUG, while a server DEBUG with a local ERROR stays
                    // DEBUG.
                    if ((RtdLocalConfig.Instance.LogFileEnabled == true) && (RtdLocalConfig.Instance.LogFileLevel != null) 
                        && (RtdLocalConfig.Instance.LogFileLevel.Trim().Length > 0))
                    {
                        Level localLevel = Level.GetLevel(RtdLocalConfig.Instance.LogFileLevel);
                        // If the local log level is lower than the one from the server,
                        // set the return level to the local one
                        if (localLevel < level)
                        {
                            level = localLevel;
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore all the exceptions coming from Level lib
                }

                // Return the level
                return level;
            }
        }

        /// <summary>
        /// Get the lowest log level defined either on the server or on the local machine for event logging
        /// </summary>
        private Level LogEventLogLevel
        {
            get
            {
                // Initialize to a valid value
                Level level = Level.Exception;
                // Same rules as LogFileLevel, applied to the event log settings.
                try
                {
                    // Get the log level from the server
                    // If it's not null or "", get the level value from the server
                    if ((ServerEventLogEnabled == true) && (ServerEventLogLevel != null) && (ServerEventLogLevel.Trim().Length > 0))
                    {
                        level = Level.GetLevel(ServerEventLogLevel);
                    }
                    if ((RtdLocalConfig.Instance.EventLogEnabled == true) && (RtdLocalConfig.Instance.LogEventLogLevel != null)
                        && (RtdLocalConfig.Instance.LogEventLogLevel.Trim().Length > 0))
                    {
                        Level localLevel = Level.GetLevel(RtdLocalConfig.Instance.LogEventLogLevel);
                        // If the local log level is lower than the one from the server,
                        // set the return level to the local one
                        if (localLevel < level)
                        {
                            level = localLevel;
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore all the exceptions coming from Level lib
                }

                // Return the level
                return level;
            }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Property indicates whether the file logging is enabled at the server level or not
        /// </summary>
        public bool ServerLogFileEnabled { get; set; }

        /// <summary>
        /// Property used to determine if logging to the Windows Event Log is enabled at server level
        /// </summary>
        public bool ServerEventLogEnabled { get; set; }


        /// <summary>
        /// Property used to determine the log file logging level at the server level
        /// <usage>
        /// When logging, only a message with a level equal to or higher than this will be logged
        /// </usage>
        /// <values>
        ///         "DEBUG", "INFO", "NOTICE", "WARN", "ERROR", "FATAL", "OFF", "UNKNOWN" 
        /// </values>
        /// </summary>
        public string ServerLogFileLevel { get; set; }

        /// <summary>
        /// Property used to determine the event log logging level at the server level
        /// <usage>
        /// When logging, only a message with a level equal to or higher than this will be logged
        /// </usage>
        /// <values>
        ///         "DEBUG", "INFO", "NOTICE", "WARN", "ERROR", "FATAL", "OFF", "UNKNOWN" 
        /// </values>
        /// </summary>
        public string ServerEventLogLevel { get; set; }

        /// <summary>
        /// Directory name for the log file. This will be a subdirectory of the user's home profile
        /// </summary>
        public string LogDirectoryName { get; set; }

        /// <summary>
        /// Application name
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Logging enabled or not
        /// </summary>
        public bool LoggingEnabled
        {
            get
            {
                return (m_logger != null);
            }
        }

        /// <summary>
        /// Determine if log level "LogLevel::logLevel" is enabled by the logger
        /// </summary>
        /// <param name="logLevel">The instance of LogLevel to check</param>
        /// <returns>True if it's enabled, false otherwise</returns>
        public bool CanLogLevel(Level logLevel)
        {
            if (m_logger == null)
                return false;

            // A composite accepts a level when any child accepts it, since each child filters on
            // its own.
            CompositeLogger cpLogger = m_logger as CompositeLogger;
            // For whatever reason, m_logger is not a cp, just return its log level
            if (cpLogger == null)
            {
                return (m_logger.Level <= logLevel);
            }
            else
            {
                foreach (Logger subLogger in cpLogger.Children)
                {
                    if (subLogger.Level <= logLevel)
                    {
                        // Yes, one of its subloggers' log level is enabled to log logLevel
                        return true;
                    }
                }
            }

            // No, all sub loggers are set to lower levels
            return false;
        }

        /// <summary>
        /// Property to expose the path of the directory where log files will be written to
        /// </summary>
        public string LogDirectoryPath
        {
            get
            {
                // Despite the "home profile" wording, SpecialFolder.Personal is the user's
                // Documents folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LogDirectoryName);
            }
        }
        #endregion
        #region Message logging methods

        /// <summary>
        /// Static method to log an exception
        /// The underlying "RtdLogging::Log(Exception)" method won't raise exception at all
        /// </summary>
        /// <param name="logger">The instance of logger to use</param>
        /// <param name="ex">The exception to log</param>
        public static void LogError(RtdLogging logger, Exception ex)
        {
            try
            {
                if (logger != null)
                    logger.Log(ex);
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// A wrapper function.  Will log a message if "logger" has a valid value
        /// </summary>
        /// <param name="logger">The instance of logger to use</param>
        /// <param name="logLevel">The instance of log level</param>
        /// <param name="format">Message format string</param>
        /// <param name="args">The arguments</param>
        public static void LogMessage(RtdLogging logger, Level logLevel, string format, params object[] args)
        {
            try
            {
                if (logger != null)
                    logger.Log(logLevel, format, args);
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// A wrapper function.  Will log a message if "logger" has a valid value
        /// </summary>
        /// <param name="logger">The instance of logger to use</param>
        /// <param name="logLevel">The instance of log level</param>
        /// <param name="message">The message to log</param>
        public static void LogMessage(RtdLogging logger, Level logLevel, string message)
        {
            try
            {
                if (logger != null)
                    logger.Log(message, logLevel);
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// A wrapper function.  Will log a message if "logger" has a valid value
        /// INFO message will be logged
        /// </summary>
        /// <param name="logger">The instance of logger to use</param>
        /// <param name="message">The message to log</param>
        public static void LogMessage(RtdLogging logger, string message)
        {
            // Routes through the static overload, so a null logger and any logging failure are
            // both silently ignored.
            LogMessage(logger, Level.Info, message);
        }
        /// <summary>
        /// Method to log an INFO message.
        /// It wouldn't raise any exception at all
        /// </summary>
        /// <param name="message">Message to be logged</param>
        public void Log(string message)
        {
            Log(message, Level.Info);
        }

        /// <summary>
        /// Method to log a message depending on the log level
        /// Does nothing if this::m_logger is null
        /// </summary>
        /// <param name="logLevel">The level of the message</param>
        /// <param name="format">Message format string</param>
        /// <param name="args">The arguments</param>
        public void Log(Level logLevel, string format, params object[] args)
        {
            try
            {
                // A format that does not match args throws here and the message is dropped
                // silently.
                string message = string.Format(format, args);

                Log(message, logLevel);
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// Method to log a message depending on the log level
        /// Does nothing if this::m_logger is null
        /// It wouldn't raise any exception at all
        /// </summary>
        /// <param name="logLevel">The level of the message</param>
        /// <param name="message">Message</param>
        public void Log(string message, Level logLevel)
        {
            try
            {
                if (m_logger != null)
                {
                    // The property is set right before each write because Context.CurrentContext
                    // is per thread; a message from a thread that never set it would leave the
                    // bracketed name empty.
                    Context.CurrentContext.SetProperty(PROPERTY_APP_NAME, ApplicationName);
                    m_logger.Log(logLevel, message);
                }
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// Method to log an exception
        /// Nothing will be logged if this.m_logger is NULL
        /// No exception will be thrown by this method
        /// </summary>
        /// <param name="ex"></param>
        public void Log(Exception ex)
        {
            try
            {
                if (m_logger != null)
                {
                    Context.CurrentContext.SetProperty(PROPERTY_APP_NAME, ApplicationName);
                    m_logger.Log(ex);
                }
            }
            catch
            {
                // Ignore all the exceptions
            }
        }

        /// <summary>
        /// Flushes the contents of the Logger buffers and closes the Logger instance.
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_logger != null)
                {
                    // Logging stopped
                    LogMessage(this, "-----------------------Logging Stopped-----------------------------");
                    // Close the instance of logger
                    m_logger.Close();
                }
            }
            catch (Exception)
            {
                // Ignore all exceptions
            }
        }

        /// <summary>
        /// Refresh the loggers by changing the lowest log level defined either on the server or on the local machine
        /// </summary>
        public void RefreshLoggers()
        {
            // On a refresh, createLogger reuses the existing m_logger. The Created flags keep each
            // sink from being added a second time, and an exception from createLogger escapes this
            // method.
            m_logger = createLogger();

            if (m_logger != null)
            {
                // A new composite logger needs context for the {property(appName)} token too.
                m_logger.IsContextEnabled = true;
                // Levels are worked out again from the current server and local settings, so
                // changing the Server* properties and then calling this method takes effect.
                CompositeLogger cp = m_logger as CompositeLogger;

                if (cp != null)
                {
                    foreach (Logger subLogger in cp.Children)
                    {
                        // Only file and event sinks are set; any other child keeps its level.
                        if (subLogger is FileLogger)
                        {
                            subLogger.Level = LogFileLevel;
                        }
                        else if (subLogger is WindowsEventLogger)
                        {
                            subLogger.Level = LogEventLogLevel;
                        }
                    }
                }
                else if (m_logger is FileLogger)
                {
                    m_logger.Level = LogFileLevel;
                }
                else if (m_logger is WindowsEventLogger)
                {
                    m_logger.Level = LogEventLogLevel;
                }
                // Logging refreshed
                LogMessage(this, "-----------------------Logging Refreshed-----------------------------");
            }
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Method to create a new logger based upon the some configuration properties.
        /// </summary>
        /// <remarks>
        /// If no logger can be created, then null is returned.
        /// </remarks>
        protected virtual Logger createLogger()
        {
            Logger logger = null;

            try
            {
                Logger fileLogger = null;

                Logger windowsEventLogger = null;

                // Create the file logger only once, when file logging is enabled on the server or locally
                if (m_fileLoggerCreated == false)
                {
                    if (this.ServerLogFileEnabled == true || RtdLocalConfig.Instance.LogFileEnabled == true)
                    {
                        fileLogger = Logger.CreateFileLogger(Path.Combine(LogDirectoryPath, LOG_FILE_NAME));

                        fileLogger.EventFormatter = new PatternEventFormatter(UserLogPattern);

                        // Buffering is off so every entry reaches disk at once and nothing is lost
                        // if the process ends without Close.
                        fileLogger.IsBufferingEnabled = false;

                        // Need this to rollover the file in case of multiple instances of the app writing to the same file
                        ((FileLogger)fileLogger).IsFileClosingEnabled = true;

                        // The pattern has no line ending of its own, so without this suffix all
                        // entries would run together on one line.
                        fileLogger.EventFormatter.Suffix = Environment.NewLine;

                        fileLogger.Level = LogFileLevel;

                        m_fileLoggerCreated = true;
                    }
                }

                if (m_eventLoggerCreated == false)
                {
                    if (ServerEventLogEnabled == true || RtdLocalConfig.Instance.EventLogEnabled == true)
                    {
                        // LogDirectoryName is passed as the event logger's argument, so the
                        // directory name and this logger's setting go together.
                        windowsEventLogger = Logger.CreateWindowsEventLogger(LogDirectoryName);  
                        windowsEventLogger.IsBufferingEnabled = false;
                        windowsEventLogger.Level = LogEventLogLevel;
                        m_eventLoggerCreated = true;
                    }
                }

                // Create the logger
                if (m_logger != null)
                {
                    // If both sinks were made in this call, only the file sink is joined and the
                    // event sink is never added, although its flag stays set.
                    Logger tempLogger = null;
                    if (fileLogger != null)
                        tempLogger = fileLogger;
                    else if (windowsEventLogger != null)
                        tempLogger = windowsEventLogger;

                    if (tempLogger != null)
                        logger = Logger.CreateCompositeLogger(m_logger, tempLogger);
                    else
                        logger = m_logger;

                    // The logger in use from now on is opened, so a new composite and sink are too.
                    logger.Open();
                }
                else // m_logger is null
                {
                    // Create a composite logger in case both file and event logging are enabled
                    if (fileLogger != null && windowsEventLogger != null)
                    {
                        logger = Logger.CreateCompositeLogger(fileLogger, windowsEventLogger);
                    }
                    else if (fileLogger != null)
                    {
                        logger = fileLogger;
                    }
                    else if (windowsEventLogger != null)
                    {
                        logger = windowsEventLogger;
                    }

                    if (logger != null)
                        logger.Open();
                }
            }
            catch (Exception ex)
            {
                // Every setup failure comes out as an ApplicationException, unlike the logging
                // methods, which swallow errors.
                throw new ApplicationException("Failed to create logger ", ex);
            }

            return logger;
        }
        #endregion
    }
}
