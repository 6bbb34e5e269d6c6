namespace Sollavo.Util.Configuration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010")]
    [System.Serializable]
    public class ApplicationConfig
    {
        List<string> m_defaultPermissionList;
        string m_abbreviation;

        /// <summary>
        /// XmlElement on a list writes each item as a repeated DefaultPermissions element with no
        /// wrapper element.
        /// </summary>
        [XmlElement("DefaultPermissions")]
        /// <summary>
        /// A list of default permissions that defines what a client can do when they
        /// use this client.
        /// </summary>
        public List<string> DefaultPermissionList
        {
            get { return m_defaultPermissionList; }
            set { m_defaultPermissionList = value; }
        }

        [XmlElement("Abbreviation")]
        /// <summary>
        /// The short name used for this application.
        /// This will be used in some log print and display applications.
        /// </summary>
        public string Abbreviation
        {
            get { return m_abbreviation; }
            set { m_abbreviation = value; }
        }
    }
    #region DailyFundSettings
    [System.Serializable]
    public class CharacteristicMapper
    {
        [XmlAttribute]
        public string SourceCharacateristicName { get; set; }
        [XmlAttribute]
        public string TargetCharacateristicName { get; set; }
        [XmlAttribute]
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Unlike the permission list, maps sit inside a Maps wrapper with one Map element each.
        /// </summary>
        [XmlArray("Maps"), XmlArrayItem("Map", Type = typeof(Map))]
        public List<Map> Maps { get; set; }

       
        /// <summary>
        /// Returns string.Empty when Maps is null, but null when no entry matches. The match is
        /// case-sensitive and the first wins among duplicate OldValues. An entry with a null
        /// OldValue throws.
        /// </summary>
        public string GetMappedValue(string oldValue)
        {
            string newValue = string.Empty;
            if (Maps != null)
                newValue =
                    Maps.Where(s => s.OldValue.Equals(oldValue))
                        .Select(s => s.NewValue)
                        .FirstOrDefault();
            return newValue;
        }
    }

    [System.Serializable]
    public class Map
    {
        [XmlAttribute]
        public string OldValue { get; set; }
        [XmlAttribute]
        public string NewValue { get; set; }
    }
    [XmlRoot("DailyFundSettings")]
    public class DailyFundSettings
    {
        private Sollavo.Util.BaseTypes.DateRangePeriod m_dailyFundDateRange;
        int m_dateRange = 1;

        /// <summary>
        /// XmlSerializer calls this constructor and then sets only the elements present, so the
        /// period is never left null when the element is missing.
        /// </summary>
        public DailyFundSettings()
        {
            this.DailyFundDateRangeName = "One Day"; //for xml de-serialiastion
        }
        
        [XmlElement("IsEnabled")]
        public bool IsEnabled { get; set; }
        [XmlElement("DateRangeChunk")]
        public int DateRangeChunk
        {
            get
            {
                // Zero or negative values read back as 1. The raw value is kept as set.
                if (m_dateRange <= 0)
                {
                    return 1;
                }
                return m_dateRange;
            }
            set { m_dateRange = value; }
        }
        /// <summary>
        /// Unlike DateRangeChunk, there is no lower bound, and the default is 0.
        /// </summary>
        [XmlElement("Parallelism")]
        public int Parallelism { get; set; }

        [XmlElement("DailyFundDateRange")]
        public string DailyFundDateRangeName
        {
            get { return m_dailyFundDateRange.Name; }
            // Stored as the parsed period, so the text read back is that period's Name, not the
            // text given.
            set { m_dailyFundDateRange = Sollavo.Util.BaseTypes.DateRangePeriod.Parse(value); }
        }
        [XmlElement("AsyncLoadEnabled")]
        public bool AsyncLoadEnabled { get; set; }
        /// <summary>
        /// Ignored so the period is serialised only once, through DailyFundDateRangeName.
        /// </summary>
        [XmlIgnore()]
        public Sollavo.Util.BaseTypes.DateRangePeriod Duration
        { get { return m_dailyFundDateRange; } }

        public override string ToString()
        {
            return string.Format("IsEnabled: {0}, DateRangeChunk: {1}, Duration: {2}, Parallelism: {3}", this.IsEnabled, DateRangeChunk, this.DailyFundDateRangeName, Parallelism);
        }
    }
    #endregion

}
namespace Sollavo.Util.Configuration
{
    using Sollavo.Util.Configuration.DataModel;
    using Sollavo.Util.Serialization;
    using System;
  using System.IO;

    /// <summary>
  /// Defines the <see cref="EnvironmentConfigHelper" />.
  /// </summary>
  public class EnvironmentConfigHelper
  {
    /// <summary>
    /// The initialiseEnvironmentConfig.
    /// </summary>
    /// <param name="environmentIdentificationConfigDirectory">The environmentIdentificationConfigDirectory<see cref="string"/>.</param>
    /// <param name="topDir">The rootDir<see cref="string"/>.</param>
    /// <param name="applicationRootDir">The applicationRootDir<see cref="string"/>.</param>
    /// <param name="environmentNamespace">The environmentNamespace<see cref="string"/>.</param>
    private static void initialiseEnvironmentConfig(string environmentIdentificationConfigDirectory, string topDir, string applicationRootDir, string environmentNamespace = null)
    {
      // Walks upward one parent per call from the start directory and stops at the first
      // EnvironmentIdentificationConfig.xml. For example, starting at C:\app\web\bin with topDir
      // C:\app, it checks bin, then web, then app, then throws. topDir must be an ancestor written
      // as DirectoryInfo gives it, with no trailing separator, or the walk passes it by and throws
      // at the root.
      var environmentIdentificationConfigPath = Path.Combine(environmentIdentificationConfigDirectory, "EnvironmentIdentificationConfig.xml");
      if (File.Exists(environmentIdentificationConfigPath))
      {
        var environmentIdentificationConfig = ObjectXmlSerializationHelper<EnvironmentIdentificationConfig>.load(environmentIdentificationConfigPath);
        LogConfigurationInfo(string.Format("*** EnvironmentIdentificationConfig Information Start ***\nPath: {0}\nSystemVariable: {1}\nNamespace: {2}\n*** EnvironmentIdentificationConfig Information End ***", environmentIdentificationConfigPath, environmentIdentificationConfig.EnvironmentConfigPathSystemVariable, environmentIdentificationConfig.EnvironmentNamespace));
        // Replaces the shared instance, so the last call wins. The namespace may be null.
        ConfigEnvironment.Instance = new ConfigEnvironment(environmentIdentificationConfig, environmentNamespace);
      }
      else if(!environmentIdentificationConfigDirectory.Equals(topDir, System.StringComparison.InvariantCultureIgnoreCase) && Directory.GetParent(environmentIdentificationConfigDirectory) != null)
      {
        var directory = new DirectoryInfo(environmentIdentificationConfigDirectory);
        initialiseEnvironmentConfig(directory.Parent.FullName, topDir, applicationRootDir, environmentNamespace);
      }
      else
      {
        // The message names applicationRootDir, not the directories searched.
        throw new EnvironmentConfigException(string.Format("Missing environment identification file for application: '{0}'.", applicationRootDir));
      }
    }

    /// <summary>
    /// The LogConfigurationInfo.
    /// </summary>
    /// <param name="info">The info<see cref="string"/>.</param>
    public static void LogConfigurationInfo(string info)
    {
    }

    /// <summary>
    /// Calling this method without the namespace will cause all configurations to be hardcoded to Matrix.
    /// </summary>
    /// <param name="topDir">The topDir<see cref="string"/>.</param>
    /// <param name="applicationRootDir">The applicationRootDir<see cref="string"/>.</param>
    public static void InitialiseEnvironmentConfig(string topDir, string applicationRootDir)
    {
      // The search starts at applicationRootDir and is bounded by topDir, so argument order
      // differs from the private method.
      initialiseEnvironmentConfig(applicationRootDir, topDir, applicationRootDir);
    }

    /// <summary>
    /// Calling this method without the namespace will cause all configurations to be hardcoded to Matrix.
    /// </summary>
    /// <param name="applicationRootDir">The applicationRootDir<see cref="string"/>.</param>
    public static void InitialiseEnvironmentConfig(string applicationRootDir)
    {
      // The start and the bound are the same directory, so only applicationRootDir itself is
      // checked.
      initialiseEnvironmentConfig(applicationRootDir, applicationRootDir, applicationRootDir);
    }

    /// <summary>
    /// Initialises the environment configuration helper for multi-tennancy.
    /// </summary>
    /// <param name="applicationRootDir">The application's root directory.</param>
    /// <param name="environmentNamespace">The tennant namespace this application will use to report errors.</param>
    public static void InitialiseEnvironmentConfig(string topDir, string applicationRootDir, string environmentNamespace)
    {
      initialiseEnvironmentConfig(applicationRootDir, topDir, applicationRootDir, environmentNamespace);
    }
  }
}
