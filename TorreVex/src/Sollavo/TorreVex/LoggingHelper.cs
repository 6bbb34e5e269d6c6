/*
 * Gives static access, with exceptions swallowed, to one shared Logging instance.
 * InitialiseLogging creates it under a log name; if it is still missing, the Logger property
 * creates it under "TALVELIX" on first use. FinaliseLogging closes it. Every log method catches
 * all exceptions, so a failed setup or a bad format only drops the message.
 */
using System;
using NSpring.Logging;

namespace Sollavo.TorreVex
{
    public static class LoggingHelper
    {
        /// <summary>
        /// Stays null if the Logging constructor throws, and in that case each access to Logger
        /// tries creation again.
        /// </summary>
        private static Logging m_logging = null;

        public static void LogError(Exception ex)
        {
            try
            {
                Logger.Log(ex);
            }
            catch
            {
            }
        }

        public static void LogMessage(Level logLevel, string format, params object[] args)
        {
            try
            {
                // Placeholders that args cannot fill throw a FormatException, which the catch
                // swallows, so the message is lost.
                string message = string.Format(format, args);
                Logger.Log(message, logLevel);
            }
            catch
            {
            }
        }

        public static void LogMessage(Level logLevel, string message)
        {
            try
            {
                Logger.Log(message, logLevel);
            }
            catch
            {
            }
        }

        public static void LogMessage(string message)
        {
            LogMessage(Level.Info, message);
        }

        public static Logging Logger
        {
            get
            {
                // Lazily creates logging under the name "TALVELIX" if InitialiseLogging was not called
                // first.
                if (m_logging == null)
                {
                    InitialiseLogging("TALVELIX");
                }

                return m_logging;
            }
        }

        public static void InitialiseLogging(string logName)
        {
            try
            {
                m_logging = new Logging(logName);
            }
            catch
            {
            }
        }

        public static void FinaliseLogging()
        {
            if (m_logging != null)
            {
                // The field keeps its reference after Close.
                m_logging.Close();
            }
        }
    }
}
