/*
 * Holds the client's local settings, loaded from rtdlocal_config.xml beside the executing assembly
 * and shared as a lazily created singleton. init deserialises the file into the singleton when the
 * file exists. Instance calls init on first use and falls back to field defaults when the file is
 * missing. Changes made in memory reach disk only through saveXmlToFilePreserveFormatting, which
 * edits selected elements of the existing file in place and does nothing if the file is absent.
 */
using System;
using System.IO;
using System.Reflection;

using System.Xml.Linq;
using System.Xml.Serialization;

using Sollavo.LorvaLio;
using Sollavo.Util.Serialization;

namespace Sollavo.TorreVex {
    [XmlRoot("RtdLocalConfig")]
    public class RtdLocalConfig {
        [XmlAttribute("xml:space")]
        public string Space = "preserve";

        /// <summary>
        /// The shared instance. init replaces it whenever the file exists, and
        /// saveXmlToFilePreserveFormatting reads its values.
        /// </summary>
        static private RtdLocalConfig s_instance;

        private string m_apiUrl = "http://localhost/TalvelixApi";
        private string m_clientApplicationId = "00000000-0000-0000-0000-000000000000";
        private ApiVersion m_apiVersion = new ApiVersion("1.1");

        private bool m_eventLogEnabled = false;
        private bool m_logFileEnabled = false;
        private string m_logFileLevel = "Info";
        private string m_logEventLogLevel = "Exception";

        private string m_clientCurrencyISO = "USD";

        // http compression
        private bool m_enableHttpCompression = false;

        // lan override
        private bool m_enableLanOverride = false;
        /// <summary>
        /// Defaults to true, so enabling LAN override alone makes ProxyHelper choose no proxy until
        /// this flag is cleared.
        /// </summary>
        private bool m_enableNoProxy = true;
        private bool m_enableManualProxy = false;
        private bool m_enableManualPac = false;
        private string m_httpProxyAddress = "";
        private string m_pacUri = "";

        private string m_defaultMethodSelection = "GroupData";

        /// <summary>
        /// Both stay zero unless the loaded file sets them.
        /// </summary>
        private int m_queryBatchSize;
        private int m_queryTimeout;

        private bool m_isIntegrationMode = false;


        /// <summary>
        /// Private, so other code gets a config through Instance.
        /// </summary>
        private RtdLocalConfig() {
         
        }

        /// <summary>
        /// The null check is repeated under a lock on the type, so a thread that waited on the lock
        /// does not load the file again. A missing file gives an instance with default values.
        /// After that, reads return the same object without reloading.
        /// </summary>
        public static RtdLocalConfig Instance {
            get {
                if( s_instance == null ) {
                    lock(typeof(RtdLocalConfig))
                    {
                        if(s_instance == null && !init()) 
                        {
                            s_instance = new RtdLocalConfig();
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Replaces the singleton with the file's contents whenever the file exists, even if one is
        /// already set, and returns whether it did so. A missing file leaves the singleton
        /// untouched.
        /// </summary>
        public static bool init()
        {
            bool isRetrieved = false;
            string filename = GetFileName();

            if (File.Exists(filename)) 
            {
                s_instance = ObjectXmlSerializationHelper<RtdLocalConfig>.load(filename);
                isRetrieved = true;
            }

            return isRetrieved;
        }

        #region public properties

        public string ApiUrl {
            get { return m_apiUrl; }
            set { m_apiUrl = value; }
        }

        public string ClientApplicationId {
            get { return m_clientApplicationId; }
            set { m_clientApplicationId = value; }
        }

        public string ClientCurrencyISO {
            get { return m_clientCurrencyISO; }
        }

        public ApiVersion ApiVersion {
            get { return m_apiVersion; }
            set { m_apiVersion = value; }
        }

        public bool EventLogEnabled {
            get { return m_eventLogEnabled; }
            set { m_eventLogEnabled = value; }
        }

        public bool LogFileEnabled {
            get { return m_logFileEnabled; }
            set { m_logFileEnabled = value; }
        }

        public string LogFileLevel {
            get { return m_logFileLevel; }
            set { m_logFileLevel = value; }
        }

        public string LogEventLogLevel {
            get { return m_logEventLogLevel; }
            set { m_logEventLogLevel = value; }
        }

        public bool EnableHttpCompression {
            get { return m_enableHttpCompression; }
            set { m_enableHttpCompression = value; }
        }

        public bool EnableLanOverride {
            get { return m_enableLanOverride; }
            set { m_enableLanOverride = value; }
        }

        public bool EnableNoProxy {
            get { return m_enableNoProxy; }
            set { m_enableNoProxy = value; }
        }

        public bool EnableManualProxy {
            get { return m_enableManualProxy; }
            set { m_enableManualProxy = value; }
        }

        public string HttpProxyAddress {
            get { return m_httpProxyAddress; }
            set { m_httpProxyAddress = value; }
        }

        public bool EnableManualPac {
            get { return m_enableManualPac; }
            set { m_enableManualPac = value; }
        }

        public string PacUri {
            get { return m_pacUri; }
            set { m_pacUri = value; }
        }

        public string DefaultMethodSelection {
            get { return m_defaultMethodSelection; }
            set { m_defaultMethodSelection = value; }
        }

        /// \brief Is Standalone or Intergration
        public bool IsIntegrationMode {
          // ProxyHelper.SetupProxy and CurrentProxyType branch on this flag.
          get { return m_isIntegrationMode; }
          set { m_isIntegrationMode = value; }
        }

        public int QueryBatchSize {
            get { return m_queryBatchSize; }
            set { m_queryBatchSize = value; }
        }

        public int QueryTimeout {
            get { return m_queryTimeout; }
            set { m_queryTimeout = value; }
        }

        #endregion

        /// <summary>
        /// returns the name and path of the rtdlocal_config.xml file in the same directory 
        /// as currently executing assembly (usually the system wide installed directory)
        /// </summary>
        /// <returns></returns>
        static public string GetFileName()
        {
            //get the physical path using LOCAL FILE Uri construction.
            System.UriBuilder uri = new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            // The path is unescaped first, so encoded characters such as %20 become spaces before
            // the directory is taken; the file name is then joined with a backslash.
            return System.IO.Path.GetDirectoryName(System.Uri.UnescapeDataString(uri.Path)) + "\\rtdlocal_config.xml";
        }

        /// <summary>
        /// saves the properties to the xml file in exactly the same formatting used in the file in the format:
        /// <Element>ConfigValue</Element>
        /// Currently supports settings as the file uses a mix of attribute and element formatting.
        /// </summary>
        static public void saveXmlToFilePreserveFormatting()
        {
            // Values come from the singleton, so Instance or init must have run first.
            string filename = GetFileName();

            if (File.Exists(filename))
            {
                XDocument xDoc = XDocument.Load(filename);

                // Only the elements listed here are written. ClientApplicationId,
                // ClientCurrencyISO, ApiVersion, IsIntegrationMode, QueryBatchSize and
                // QueryTimeout keep whatever the file already holds.
                updateElement(xDoc.Root, "ApiUrl", s_instance.ApiUrl);

                // Booleans are lower-cased, so True is written as true, the form XML booleans use.
                updateElement(xDoc.Root, "EventLogEnabled", s_instance.EventLogEnabled.ToString().ToLower());
                updateElement(xDoc.Root, "LogFileEnabled", s_instance.LogFileEnabled.ToString().ToLower());
                updateElement(xDoc.Root, "LogFileLevel", s_instance.LogFileLevel);
                updateElement(xDoc.Root, "LogEventLogLevel", s_instance.LogEventLogLevel);

                updateElement(xDoc.Root, "EnableHttpCompression", s_instance.EnableHttpCompression.ToString().ToLower());

                updateElement(xDoc.Root, "EnableLanOverride", s_instance.EnableLanOverride.ToString().ToLower());
                updateElement(xDoc.Root, "EnableNoProxy", s_instance.EnableNoProxy.ToString().ToLower());
                updateElement(xDoc.Root, "EnableManualProxy", s_instance.EnableManualProxy.ToString().ToLower());
                updateElement(xDoc.Root, "HttpProxyAddress", s_instance.HttpProxyAddress);
                updateElement(xDoc.Root, "EnableManualPac", s_instance.EnableManualPac.ToString().ToLower());
                updateElement(xDoc.Root, "PacUri", s_instance.PacUri);

                updateElement(xDoc.Root, "DefaultMethodSelection", s_instance.DefaultMethodSelection);

                xDoc.Save(filename);
            }
        }

        /// <summary>
        /// Matches only a direct child with the given name; a missing element is appended at the
        /// end of the parent.
        /// </summary>
        public static void updateElement(XElement parent, string name, string value)
        {
            XElement node = parent.Element(name);

            if (node != null)
            {
                node.SetValue(value);
            }
            else
            {
                addNewElement(parent, name, value);
            }
        }

        private static void addNewElement(XElement parent, string name, string value)
        {
            // The tab before the element and the newline after it keep an appended element on its
            // own indented line, like the existing entries.
            XText t = new XText("\t");
            parent.Add(t);
            XElement newNode = new XElement(name, value);
            parent.Add(newNode);
            XText t2 = new XText(Environment.NewLine);
            parent.Add(t2);
        }

        /// <summary>
        /// Does nothing for a null element; passing a null value to SetAttributeValue removes the
        /// attribute.
        /// </summary>
        private static void updateAttribute(XElement element, string name, string value)
        {
            if (element != null)
            {
                element.SetAttributeValue(name, value);
            }
        }

    }

    
}
