using System;
using System.IO;
using System.Xml.Serialization;

namespace Sollavo.Util.Configuration
{
    /// <summary>
    /// A settings object kept as an XML file, read back by XmlSerializer as the derived type.
    /// checkInstance reloads it when the file changes on disk.
    /// </summary>
    public class Config
    {
        private string m_directory;
        private string m_fileName;
        private bool m_reloadOnChange;
        private DateTime m_fileTime = DateTime.MinValue;
        private DateTime m_lastCheck = DateTime.MinValue;

        public Config()
        {
        }

        /// <param name="directory">the folder of the file</param>
        /// <param name="fileName">the file's name</param>
        /// <param name="createDirectory">true creates the folder where it is missing</param>
        /// <param name="reloadOnChange">true lets checkInstance reload the file when it changes</param>
        public Config(string directory, string fileName, bool createDirectory, bool reloadOnChange)
        {
            m_directory = directory;
            m_fileName = fileName;
            m_reloadOnChange = reloadOnChange;
            if (createDirectory && !Directory.Exists(directory)) Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// The fewest seconds between two looks at the file for changes.
        /// </summary>
        [XmlIgnore]
        public int ReloadDelay { get; set; }

        /// <summary>
        /// The file's path.
        /// </summary>
        [XmlIgnore]
        public string FullFileName
        {
            get { return Path.Combine(m_directory, m_fileName); }
        }

        /// <summary>
        /// Reads the file into a new object of this type, which keeps this one's file and reload
        /// settings.
        /// </summary>
        public virtual Config load()
        {
            Config loaded;
            DateTime fileTime = File.GetLastWriteTimeUtc(FullFileName);
            using (FileStream stream = File.OpenRead(FullFileName))
            {
                loaded = (Config)new XmlSerializer(GetType()).Deserialize(stream);
            }
            loaded.m_directory = m_directory;
            loaded.m_fileName = m_fileName;
            loaded.m_reloadOnChange = m_reloadOnChange;
            loaded.ReloadDelay = ReloadDelay;
            loaded.m_fileTime = fileTime;
            loaded.m_lastCheck = DateTime.UtcNow;
            return loaded;
        }

        /// <summary>
        /// Returns the instance, or the file read again where it changed on disk since it was read,
        /// looking no more often than ReloadDelay. A file that can't be read leaves the instance.
        /// </summary>
        public static Config checkInstance(Config instance)
        {
            if (instance == null || !instance.m_reloadOnChange || DateTime.UtcNow < instance.m_lastCheck.AddSeconds(instance.ReloadDelay))
            {
                return instance;
            }
            instance.m_lastCheck = DateTime.UtcNow;
            try
            {
                if (File.Exists(instance.FullFileName) && File.GetLastWriteTimeUtc(instance.FullFileName) != instance.m_fileTime)
                {
                    return instance.load();
                }
            }
            catch (Exception)
            {
            }
            return instance;
        }
    }
}
