/*
 * Keeps the current session's login state, user details and permissions. When most of its values
 * change, it writes the whole object to a temp XML file named after the process ID. Most setters
 * compare first and save only on a change, using UpdateValue for the flags; Permissions and
 * setPermission change memory without saving. A change of IsLoggedIn wipes the user-specific
 * values before the new flag is stored and saved. DeserializeFromXml reads the file back,
 * DeleteFile removes it, and HouseKeep deletes old files matching the same name pattern.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Sollavo.Util.Serialization;

namespace Sollavo.TorreVex.DataModel
{
    [Serializable]
    public class SharedData
    {
        private const string CATEGORY_INTERNAL = "Internal";

        private bool m_isLoggedIn, m_isConnected, m_isEmulated, m_hasClientDataVisibility, m_pendingQueries;
        private string m_userName = String.Empty;
        private string m_userEmail = String.Empty;
        private string m_clientType = String.Empty;
        private Dictionary<string, bool> m_permissions = new Dictionary<string, bool>();
        private SplashScreenDefinition m_splashScreenDefinition;
        /// <summary>
        /// Static, so all instances in a process share one file path.
        /// </summary>
        private static string m_storagePath;

        public SharedData()
        {
        }

        /// <summary>
        /// Marked XmlIgnore, so the definition is never in the file, even though a change still
        /// triggers a save.
        /// </summary>
        [XmlIgnore]
        public SplashScreenDefinition SplashScreenDefinition
        {
            get { return m_splashScreenDefinition; }
            set
            {
                if (m_splashScreenDefinition != value)
                {
                    m_splashScreenDefinition = value;
                    SerializeToXml();
                }
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                return m_isLoggedIn;
            }
            set
            {
                // A change in either direction, log in or log out, first clears permissions,
                // names, email, client type, visibility, pending queries and the splash
                // definition; IsConnected and IsEmulated are kept.
                if (value != m_isLoggedIn)
                {
                    ClearAllValues();
                }

                // Only this step saves, so the cleared values and the new flag reach the file in
                // one write.
                UpdateValue(ref m_isLoggedIn, value);
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_isConnected;
            }
            set
            {
                UpdateValue(ref m_isConnected, value);
            }
        }

        public bool IsEmulated
        {
            get
            {
                return m_isEmulated;
            }
            set
            {
                UpdateValue(ref m_isEmulated, value);
            }

        }

        public bool HasClientDataVisibility
        {
            get
            {
                return m_hasClientDataVisibility;
            }
            set
            {
                UpdateValue(ref m_hasClientDataVisibility, value);
            }
        }
        
        [XmlIgnore]
        public bool IsInternalUser
        {
            get
            {
                // True only when the "Internal" key exists and is set to true.
                return hasPermission(CATEGORY_INTERNAL);
            }
        }

        /// <summary>
        /// Only permissions granted as true are listed, so a denied entry is dropped on the next
        /// save and load. An array, so that loading the file hands the read entries to the setter.
        /// </summary>
        public string[] Permissions
        {
            get
            {
                List<string> permissionsList = new List<string>();

                foreach (string permissionType in m_permissions.Keys)
                {
                    if (m_permissions[permissionType])
                    {
                        permissionsList.Add(permissionType);
                    }
                }

                return permissionsList.ToArray();
            }
            set
            {
                // Replaces all entries and does not save; a null array throws when the loop reads
                // it.
                m_permissions = new Dictionary<string, bool>();
                
                foreach (string permissionType in value)
                {
                    setPermission(permissionType, true);
                }
            }
        }

        public bool hasPermission(string permissionType)
        {
            bool value = false;

            if (m_permissions.ContainsKey(permissionType))
            {
                value = m_permissions[permissionType];
            }

            return value;
        }

        public void setPermission(string permissionType, bool value)
        {                       
            // Removing first lets an existing key take the new value instead of throwing on Add; a
            // null key throws.
            if (m_permissions.ContainsKey(permissionType))
            {
                m_permissions.Remove(permissionType);
            }
            m_permissions.Add(permissionType, value);
        }

        public bool PendingQueries
        {
            get
            {
                return m_pendingQueries;
            }
            set
            {
                UpdateValue(ref m_pendingQueries, value);
            }
        }

        public bool IsApiPermissionsOnly
        {
            get {
                // Counts entries set to false as well, so a single denied permission makes this
                // false even though Permissions returns an empty array.
                return m_permissions.Count == 0;
            }
        }

        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                // Saves only when the text actually changes, using string value comparison.
                if (m_userName != value)
                {
                    m_userName = value;
                    SerializeToXml();
                }
            }
        }

        public string LoggedInUserEmail
        {
            get
            {
                return m_userEmail;
            }
            set
            {
                if (m_userEmail != value)
                {
                    m_userEmail = value;
                    SerializeToXml();
                }
            }
        }

        public string ClientType
        {
            get
            {
                return m_clientType;
            }
            set
            {
                if (m_clientType != value)
                {
                    m_clientType = value;
                    SerializeToXml();
                }
            }
        }

        public static string StoragePath
        {
            get
            {
                // Built once per process; for process ID 4120, the path is DXLAPI4120.tmp inside
                // the user's temp folder.
                if (String.IsNullOrEmpty(m_storagePath))
                {
                    //Generate the file name
                    m_storagePath = String.Format("DXLAPI{0}.tmp", Process.GetCurrentProcess().Id);

                    //Build the temp path
                    m_storagePath = Path.Combine(Path.GetTempPath(), m_storagePath);
                }
                return m_storagePath;
            }
        }

        public static SharedData DeserializeFromXml()
        {
            try
            {
                string path = StoragePath;
                // A missing file or any load failure gives null rather than an exception.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return ObjectXmlSerializationHelper<SharedData>.load(path, SerializedFormat.XML);
                }
           }
           catch { }
           return null;
        }

        public bool SerializeToXml()
        {
            try
            {
                // Any exception, such as one from a locked or unwritable file, is swallowed and
                // reported as false.
                ObjectXmlSerializationHelper<SharedData>.save(this, StoragePath, SerializedFormat.XML);
                return true;
            }
            catch { }

            return false;
        }

        public static void DeleteFile()
        {
            try
            {
                // Reads the field rather than StoragePath, so nothing is deleted if no path was
                // ever built in this process.
                if (!string.IsNullOrEmpty(m_storagePath) && File.Exists(m_storagePath))
                {
                    File.Delete(m_storagePath);
                }
            }
            catch { }
        }

        public static void HouseKeep()
        {
            try
            {
                string tmpPath = Path.GetTempPath();

                if (Directory.Exists(tmpPath))
                {
                    // Matches files from every process, not just this one.
                    string[] tmpFiles = Directory.GetFiles(tmpPath, "DXLAPI*.tmp");
                    foreach (string tmpFile in tmpFiles)
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(tmpFile);
                            // Deletes only files created more than a month before now, for example
                            // one created 40 days ago. A file that cannot be read or deleted is
                            // skipped, and the loop continues with the rest.
                            if (fi.CreationTime < DateTime.Now.AddMonths(-1))
                            {
                                File.Delete(tmpFile);
                            }
                        }
                        catch { }
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// Takes the field by ref so that one helper can compare, store and save any of the flags.
        /// </summary>
        private void UpdateValue(ref bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                oldValue = newValue;
                SerializeToXml();
            }
        }

        private void ClearAllValues()
        {
            // Does not save; the caller's following UpdateValue writes the result.
            m_permissions.Clear();
            m_hasClientDataVisibility = false;
            m_pendingQueries = false;
            m_userName = String.Empty;
            m_clientType = String.Empty;
            m_userEmail = String.Empty;
            m_splashScreenDefinition = null;
        }
    }
}
