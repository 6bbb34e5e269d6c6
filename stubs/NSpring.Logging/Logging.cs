// Stand-in for NSpring.Logging, an outside logging library that no registry serves. It holds only
// the members that the toolkit calls: levels, file, event-log and composite loggers, a pattern
// formatter and a per-thread context.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using NSpring.Logging.EventFormatters;
using NSpring.Logging.Loggers;

namespace NSpring.Logging
{
    /// <summary>
    /// A logging level. Levels are ordered from All (everything is logged) to None (nothing is).
    /// </summary>
    public sealed class Level
    {
        public static readonly Level All = new Level("All", 0);
        public static readonly Level Verbose = new Level("Verbose", 1);
        public static readonly Level Debug = new Level("Debug", 2);
        public static readonly Level Config = new Level("Config", 3);
        public static readonly Level Info = new Level("Info", 4);
        public static readonly Level Warning = new Level("Warning", 5);
        public static readonly Level Exception = new Level("Exception", 6);
        public static readonly Level None = new Level("None", 7);

        private static readonly Level[] s_levels = { All, Verbose, Debug, Config, Info, Warning, Exception, None };
        private readonly int m_priority;

        private Level(string name, int priority)
        {
            Name = name;
            m_priority = priority;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The level of that name, in any letter case; an unknown name is an ArgumentException.
        /// </summary>
        public static Level GetLevel(string name)
        {
            foreach (Level level in s_levels)
            {
                if (string.Equals(level.Name, name == null ? null : name.Trim(), StringComparison.OrdinalIgnoreCase)) return level;
            }
            throw new ArgumentException("Unknown level: " + name);
        }

        public static bool operator <(Level first, Level second) { return first.m_priority < second.m_priority; }
        public static bool operator >(Level first, Level second) { return first.m_priority > second.m_priority; }
        public static bool operator <=(Level first, Level second) { return first.m_priority <= second.m_priority; }
        public static bool operator >=(Level first, Level second) { return first.m_priority >= second.m_priority; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One message to log, with the context properties of the thread that logged it.
    /// </summary>
    public class Event
    {
        internal Event(Level level, string message, IDictionary<string, string> properties)
        {
            Timestamp = DateTime.Now;
            Level = level;
            Message = message;
            Properties = properties;
        }

        public DateTime Timestamp { get; private set; }
        public Level Level { get; private set; }
        public string Message { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }
    }

    /// <summary>
    /// The properties that this thread adds to what it logs.
    /// </summary>
    public class Context
    {
        [ThreadStatic]
        private static Context s_current;

        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();

        public static Context CurrentContext
        {
            get { return s_current ?? (s_current = new Context()); }
        }

        public void SetProperty(string name, object value)
        {
            m_properties[name] = value == null ? null : value.ToString();
        }

        internal IDictionary<string, string> Copy()
        {
            return new Dictionary<string, string>(m_properties);
        }
    }

    /// <summary>
    /// Writes the messages at or above its Level somewhere.
    /// </summary>
    public abstract class Logger
    {
        private readonly List<Event> m_buffer = new List<Event>();

        protected Logger()
        {
            Level = Level.All;
            EventFormatter = new PatternEventFormatter("{timestamp} [{levelName:case=upper}] {message}");
        }

        public Level Level { get; set; }

        /// <summary>
        /// While true, messages are kept until Close.
        /// </summary>
        public bool IsBufferingEnabled { get; set; }

        /// <summary>
        /// While true, each message carries its thread's context properties.
        /// </summary>
        public bool IsContextEnabled { get; set; }

        public EventFormatter EventFormatter { get; set; }

        public static FileLogger CreateFileLogger(string filePath)
        {
            return new FileLogger(filePath);
        }

        public static WindowsEventLogger CreateWindowsEventLogger(string logName)
        {
            return new WindowsEventLogger(logName);
        }

        public static CompositeLogger CreateCompositeLogger(params Logger[] children)
        {
            return new CompositeLogger(children);
        }

        public virtual void Open()
        {
        }

        /// <summary>
        /// Writes what is buffered.
        /// </summary>
        public virtual void Close()
        {
            Event[] buffered = m_buffer.ToArray();
            m_buffer.Clear();
            foreach (Event e in buffered) Write(e);
        }

        public void Log(string message)
        {
            Log(Level.Info, message);
        }

        public void Log(Exception exception)
        {
            Log(Level.Exception, exception.ToString());
        }

        public void Log(Level level, string message)
        {
            Log(new Event(level, message, IsContextEnabled ? Context.CurrentContext.Copy() : new Dictionary<string, string>()));
        }

        internal void Log(Event e)
        {
            if (e.Level < Level || Level == Level.None) return;
            if (IsBufferingEnabled) m_buffer.Add(e);
            else Write(e);
        }

        protected abstract void Write(Event e);
    }
}

namespace NSpring.Logging.Loggers
{
    /// <summary>
    /// Appends to a file whose name may hold {yyyy} (the year) and {woy} (the week of the year).
    /// </summary>
    public class FileLogger : Logger
    {
        private readonly string m_filePattern;
        private StreamWriter m_writer;
        private string m_writerPath;

        internal FileLogger(string filePattern)
        {
            m_filePattern = filePattern;
        }

        /// <summary>
        /// While true, the file is closed after every message, so other processes can write to it.
        /// </summary>
        public bool IsFileClosingEnabled { get; set; }

        public string GetFilePath(DateTime time)
        {
            int week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            return m_filePattern.Replace("{yyyy}", time.Year.ToString("0000")).Replace("{woy}", week.ToString("00"));
        }

        public override void Close()
        {
            base.Close();
            if (m_writer != null) m_writer.Dispose();
            m_writer = null;
        }

        protected override void Write(Event e)
        {
            string path = GetFilePath(e.Timestamp);
            string text = EventFormatter.Format(e);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (IsFileClosingEnabled)
            {
                File.AppendAllText(path, text);
                return;
            }
            if (m_writerPath != path)
            {
                if (m_writer != null) m_writer.Dispose();
                m_writer = new StreamWriter(path, true) { AutoFlush = true };
                m_writerPath = path;
            }
            m_writer.Write(text);
        }
    }

    /// <summary>
    /// Writes to the system's event log, under the log name as its source.
    /// </summary>
    public class WindowsEventLogger : Logger
    {
        private readonly string m_source;

        internal WindowsEventLogger(string source)
        {
            m_source = source;
        }

        protected override void Write(Event e)
        {
            EventLogEntryType type = e.Level >= Level.Exception ? EventLogEntryType.Error
                : e.Level >= Level.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
            if (!EventLog.SourceExists(m_source)) EventLog.CreateEventSource(m_source, "Application");
            EventLog.WriteEntry(m_source, EventFormatter.Format(e), type);
        }
    }

    /// <summary>
    /// Hands each message to its children, each filtering by its own level.
    /// </summary>
    public class CompositeLogger : Logger
    {
        internal CompositeLogger(Logger[] children)
        {
            Children = children;
        }

        public Logger[] Children { get; private set; }

        public override void Open()
        {
            foreach (Logger child in Children) child.Open();
        }

        public override void Close()
        {
            base.Close();
            foreach (Logger child in Children) child.Close();
        }

        protected override void Write(Event e)
        {
            foreach (Logger child in Children) child.Log(e);
        }
    }
}

namespace NSpring.Logging.EventFormatters
{
    /// <summary>
    /// Turns a message into text, followed by Suffix.
    /// </summary>
    public abstract class EventFormatter
    {
        public string Suffix { get; set; }

        public abstract string Format(Event e);
    }

    /// <summary>
    /// Fills a pattern's {timestamp}, {levelName} ({levelName:case=upper} in capitals),
    /// {property(name)} and {message} tokens.
    /// </summary>
    public class PatternEventFormatter : EventFormatter
    {
        private readonly string m_pattern;

        public PatternEventFormatter(string pattern)
        {
            m_pattern = pattern;
        }

        public override string Format(Event e)
        {
            StringBuilder text = new StringBuilder(m_pattern)
                .Replace("{timestamp}", e.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Replace("{levelName:case=upper}", e.Level.Name.ToUpperInvariant())
                .Replace("{levelName}", e.Level.Name);
            foreach (KeyValuePair<string, string> property in e.Properties)
            {
                text.Replace("{property(" + property.Key + ")}", property.Value);
            }
            string result = System.Text.RegularExpressions.Regex.Replace(text.ToString(), @"\{property\([^)]*\)\}", "");
            return result.Replace("{message}", e.Message) + Suffix;
        }
    }
}
