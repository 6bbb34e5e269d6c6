/*
 * Holds the user's preferences as one shared instance, persisted to Preferences.xml in a folder
 * under the Documents directory. initConfig must run first: it picks the folder, builds a default
 * instance, and replaces it with the loaded file when one exists or writes the defaults out when
 * none does. It then reapplies the values that the file cannot hold. saveConfig always writes the
 * shared instance, whichever object it is called on. GetHelpUrl builds the help link, adding fixed
 * query pairs only for known live chat addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sollavo.Util.Configuration;
using Sollavo.Util.Serialization;
using Sollavo.Util.Web;

namespace Sollavo.TorreVex.DataModel
{
    [XmlRoot("Preferences")]
    [XmlInclude(typeof(Message))]
    public class Preferences : Config
    {
        /// <summary>
        /// The shared instance: set by initConfig and by getInstance, and the object that
        /// saveConfig writes.
        /// </summary>
        private static Preferences s_instance = null;
        /// <summary>
        /// Static, so ApplicationDir on any instance reads and writes this same path.
        /// </summary>
        private static string m_storagePath = null; //Where all the preference files and configuration are stored.
        /// <summary>
        /// Folder name that StoragePath creates under Documents.
        /// </summary>
        private const string PRODUCT_NAME = "MITEZA Securities Finance Toolkit";
        private const string PREF_FILENAME = "Preferences.xml";
        private const int RELOAD_DELAY = 1;

        private string m_mailServer;

        //Preference Options.
        #region Preference Options and defaults

        private bool m_horizontalOutput = true;
        private bool m_paneVisible = true;
        private bool m_showDeltaFields = true;
        private bool m_showQuantityFields = true;
        private bool m_showValueFields = true;
        private bool m_overwriteExisting = false;
        private string m_addinConfigMailServer;
        private int m_instrumentSearchIdType = 1;
        private int m_instrumentSearchType = 0;
        private int m_instrumentQueryType = 0;
        private bool m_showFieldNames = false;
        private bool m_showAdvancedOptions = false;
        private bool m_outputDisplayNames = true; //Default to display names
        private string m_emailAddress;
        private bool m_useAdvancedEmail = true;
        private List<Message> m_supressedMessages = new List<Message>();
        private string m_clientCurrencyISO = string.Empty;
        private int m_queryBatchSize = -1;
        private int m_queryTimeout = -1;
        private DateTime? m_latestDataPublishDate;
        private string m_helpUrl;
        private string m_supportEmail;
        private DateTime m_lastMessageShown = DateTime.MinValue;

        #endregion

        #region Constructors, Singleton support

        /// <summary>
        /// Parameterless form required for XML deserialization; it leaves every field at the
        /// defaults above until the file's values are applied.
        /// </summary>
        public Preferences()
        {
        }

        public Preferences(string dirName, string addinConfigMailServer)
            : base(dirName, PREF_FILENAME, false, true)
        {
            // The mail server is not serialized, so it lives only in memory and must be set again
            // after each load.
            this.m_addinConfigMailServer = addinConfigMailServer;
        }


        public static void initConfig(string addinConfigMailServer)
        {
            // Reading StoragePath may create the default Documents folder, so the file test below
            // looks in an existing directory.
            string storageLocation = StoragePath;
            bool preferenceFileExists = false;
            s_instance = new Preferences(storageLocation, addinConfigMailServer);
            if (!string.IsNullOrEmpty(storageLocation) && File.Exists(Path.Combine(storageLocation, PREF_FILENAME)))
            {
                try
                {
                    // load replaces the instance; if it fails the defaults from the constructor
                    // stay, and the file is not saved over.
                    preferenceFileExists = true;
                    s_instance = (Preferences)s_instance.load();
                }
                catch { }
            }

            // Reached when no preference file was found, so a first run writes the defaults and
            // creates the file.
            if (!preferenceFileExists)
            {
                s_instance.saveConfig();
            }
            // Set after loading because the loaded object replaces the one built above.
            s_instance.ReloadDelay = RELOAD_DELAY;
            if (s_instance != null)
            {
                // The loaded object comes from XML, which ignores ApplicationDir and
                // AddinConfigMailServer, so both are applied again here.
                s_instance.ApplicationDir = storageLocation;
                s_instance.AddinConfigMailServer = addinConfigMailServer;
            }
        }

        /// <summary>
        /// Always writes s_instance rather than this, to StoragePath plus Preferences.xml, and
        /// returns true; any exception from the save helper is not caught here.
        /// </summary>
        public bool saveConfig()
        {
            string fileName = Path.Combine(StoragePath, PREF_FILENAME);
            ObjectXmlSerializationHelper<Preferences>.save(s_instance, fileName);
            return true;
        }

        //Return the instace of this configuration.  Singleton
        public static Preferences getInstance()
        {
            //Check for instance
            s_instance = (Preferences)Config.checkInstance(s_instance);
            // Whatever Config.checkInstance returns also replaces the shared instance, so later
            // saveConfig calls write that object.
            return s_instance;
        }

        public override Config load()
        {
            // A loaded object of another type becomes null through the as cast, and that null is
            // returned unchanged.
            Preferences rtn = base.load() as Preferences;
            if (rtn != null)
            {
                rtn.ApplicationDir = this.ApplicationDir;
                // Copied from the current object because the file never contains this XmlIgnore
                // field.
                rtn.AddinConfigMailServer = this.AddinConfigMailServer;
            }
            return rtn;
        }

        #endregion Constructors, Singleton support

        #region Config Option Accessors

        /// <summary>
        /// Backed by the static path field, so setting it on any instance moves where StoragePath
        /// points and where saveConfig writes, for every instance. Setting it to null or empty
        /// makes the next StoragePath read rebuild the Documents default.
        /// </summary>
        [XmlIgnore()]
        public string ApplicationDir
        {
            get { return m_storagePath; }
            set { m_storagePath = value; }
        }

        public bool ShowFieldNames
        {
            get { return m_showFieldNames; }
            set { m_showFieldNames = value; }
        }

        public bool ShowDeltaFields
        {
            get { return m_showDeltaFields; }
            set { m_showDeltaFields = value; }
        }

        public bool ShowQuantityFields
        {
            get { return m_showQuantityFields; }
            set { m_showQuantityFields = value; }
        }

        public bool ShowValueFields
        {
            get { return m_showValueFields; }
            set { m_showValueFields = value; }
        }

        public bool ShowAdvancedOptions
        {
            get { return m_showAdvancedOptions; }
            set { m_showAdvancedOptions = value; }
        }
        
        public bool PaneVisible
        {
            get { return m_paneVisible; }
            set { m_paneVisible = value; }
        }
        
        public bool OverwriteExisting
        {
            get { return m_overwriteExisting; }
            set { m_overwriteExisting = value; }
        }

        public bool HorizontalOutput
        {
            get { return m_horizontalOutput; }
            set { m_horizontalOutput = value; }
        }

        public int InstrumentSearchIdType
        {
            get { return m_instrumentSearchIdType; }
            set { m_instrumentSearchIdType = value; }
        }

        public int InstrumentSearchType
        {
            get { return m_instrumentSearchType; }
            set { m_instrumentSearchType = value; }
        }

        public int InstrumentQueryType
        {
            get { return m_instrumentQueryType; }
            set { m_instrumentQueryType = value; }
        }

        public bool OutputDisplayNames
        {
            get { return m_outputDisplayNames; }
            set { m_outputDisplayNames = value; }
        }

        public string EmailAddress
        {
            get { return m_emailAddress; }
            set { m_emailAddress = value; }
        }

        /// <summary>
        /// Comes only from the initConfig argument, never from the file.
        /// </summary>
        [XmlIgnore()]
        public string AddinConfigMailServer
        {
            get { return m_addinConfigMailServer; }
            set { m_addinConfigMailServer = value; }
        }

        public bool UseAdvancedEmail
        {
            get { return m_useAdvancedEmail; }
            set { m_useAdvancedEmail = value; }
        }

        //If the StoragePath is returned and it is null or empty it will automatically create
        //a public or user specified writeable folder for the apps preferences.

        [XmlIgnore()]
        static string StoragePath
        {
            // Environment.SpecialFolder.Personal is the user's Documents folder, and
            // CreateDirectory runs only when the folder is missing. A path set through
            // ApplicationDir is returned as is, without being created.
            get
            {
                if (string.IsNullOrEmpty(m_storagePath))
                {
                    m_storagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PRODUCT_NAME);
                    if (!Directory.Exists(m_storagePath)) Directory.CreateDirectory(m_storagePath);
                }
                return m_storagePath;
            }
        }

        #endregion

        #region Message handling

        /// <summary>
        /// Clears this object's list, then saveConfig writes the shared instance, so the cleared
        /// list reaches the file only when this object is that instance.
        /// </summary>
        public bool ResetSupressedMessages()
        {
            m_supressedMessages.Clear();
            return this.saveConfig();
        }

        /// <summary>
        /// List of supressed messages for a user
        /// </summary>
        [XmlArray("SuppressedMessages"), XmlArrayItem("Message")]
        public List<Message> SuppressedMessages
        {
            get { return m_supressedMessages; }
            // MessageHelper reads a null list here as nothing suppressed.
            set { m_supressedMessages = value; }
        }

        #endregion
        
        public DateTime? LatestDataPublishDate
        {
            get { return m_latestDataPublishDate; }
            set { m_latestDataPublishDate = value; }
        }


        public string ClientCurrencyISO
        {
            get { return m_clientCurrencyISO; }
            set { m_clientCurrencyISO = value; }
        }


        public int QueryBatchSize
        {
            get { return m_queryBatchSize; }
            set { m_queryBatchSize = value; }
        }


        public int QueryTimeout
        {
            get { return m_queryTimeout; }
            set { m_queryTimeout = value; }
        }

        public string MailServer
        {
            get {
                return m_mailServer;
            }
            set {
                m_mailServer = value;
            }
        }

        public string HelpUrl
        {
            get { return m_helpUrl; }
            set { m_helpUrl = value; }
        }

        public string SupportEmail
        {
            get { return m_supportEmail; }
            set { m_supportEmail = value; }
        }

        public DateTime LastMessageShown
        {
            get { return m_lastMessageShown; }
            set { m_lastMessageShown = value; }
        }

        /// <summary>
        /// Prefixes that mark a help address as a live chat; GetHelpUrl matches them with
        /// StartsWith after trimming.
        /// </summary>
        private static readonly string[] s_defaultLiveChatLinks = new[]
        {
            "https://livechat.example",
            "https://livechat.secure.example",
            "https://support-chat.example",
            "https://support-chat.secure.example",
        };

        /// <summary>
        /// Example: a HelpUrl made of one of the prefixes plus a path and an old buttonOrigin pair
        /// has that pair and any suppliedProduct pair removed. Then buttonOrigin MSF, suppliedEmail
        /// with the given email, and suppliedProduct SFT are appended through URLPath. Any other
        /// address is passed on with no pairs added.
        /// </summary>
        public string GetHelpUrl(string email = null)
        {
            var queryToAppend = new Dictionary<string, string>();

            // A null HelpUrl skips the check and goes straight to the final call with an empty set
            // of pairs.
            if (this.HelpUrl != null)
            {
                // check that the HelpUrl is one of the known live chats
                var helpUrlToCheck = this.HelpUrl.Trim();

                // The match is a case-sensitive prefix test, so a listed address followed by any
                // path or query still matches.
                if (s_defaultLiveChatLinks.Any(url => helpUrlToCheck.StartsWith(url)))
                {
                    // make sure that we don't append the query twice.
                    helpUrlToCheck = URLPath.RemoveParametersFromUrl(helpUrlToCheck, new List<string> { "buttonOrigin", "suppliedProduct" });
                    queryToAppend.Add("buttonOrigin", "MSF");
                    queryToAppend.Add("suppliedEmail", email);
                    queryToAppend.Add("suppliedProduct", "SFT");
                    return URLPath.AppendQueryToUrl(helpUrlToCheck, queryToAppend);
                }
            }

            // Addresses that do not match go through untrimmed, since only the live chat branch
            // uses the trimmed copy.
            return URLPath.AppendQueryToUrl(this.HelpUrl, queryToAppend);
        }
    }
}
