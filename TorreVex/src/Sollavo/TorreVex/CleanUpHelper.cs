/*
 * Removes an Excel add-in product from a Windows machine: its Active Setup keys, the XLL entries
 * in each user's per-version Excel Options and Add-in Manager keys, its COM add-in and RTD server
 * registrations, its Windows Installer records and Uninstall entry, and its program, Start menu
 * and Documents folders. Callers subscribe to the static CleanUpHelperEvent and call the public
 * steps one at a time; each step wraps its work in [STARTING] and [FINISHED] messages. Every
 * action and failure goes through notifyCallerOfAction, which raises the event and sets HasFails
 * for FAIL or ERROR messages. Each step takes isTestMode; when it is true, keys are opened
 * read-only and planned deletions are still reported, but nothing is deleted or written. The
 * installer step relies on initialise having first recorded which product subkeys carry the
 * product name, and it calls initialise itself if that has not happened.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace Sollavo.TorreVex
{
    /// <summary>
    /// All state is static, so one clean-up run at a time shares HasFails, the initialised flag and
    /// the saved product-code lists. Only initialise resets them, and HasFails is only reset there.
    /// </summary>
    public class CleanUpHelper
    {
        #region Constants

        /// <summary>
        /// Process.GetProcessesByName takes the process name without the .exe extension.
        /// </summary>
        private const string EXCEL_PROCESS_NAME = "excel";
        private const string EXCEL_RUNNING_CAPTION = "Excel running!";
        private const string EXCEL_RUNNING_MESSAGE = "Excel must not be running when performing a clean-up of the MITEZA Securities Finance Toolkit.\n\nPlease close Excel and try again.";

        //  Active_Setup registry keys
        private const string REG_KEY_ACTIVE_SETUP_REG = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\>ihsmarkitaddin";
        private const string REG_KEY_ACTIVE_SETUP_UNREG = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\<ihsmarkitaddin";

        //  XLL registry keys
        private const string REG_KEY_VERSION_OPTIONS = "Software\\Microsoft\\Office\\{0}.0\\Excel\\Options";
        private const string REG_KEY_VERSION_ADDIN_MANAGER = "Software\\Microsoft\\Office\\{0}.0\\Excel\\Add-in Manager";

        //  Action registry keys
        private const string REG_KEY_ADDINS = "Software\\Microsoft\\Office\\Excel\\Addins";
        /// <summary>
        /// Selects how deleteXLLRegistryValue treats a key. Options holds OPEN-numbered values that
        /// must be renumbered after a removal. AddinManager values are removed by name suffix
        /// alone.
        /// </summary>
        private enum XllEntryType { Options, AddinManager }

        //  Installer registry keys
        private const string REG_KEY_INSTALLER_PRODUCTS = "Installer\\Products";
        /// <summary>
        /// The first three installer paths are opened under HKEY_CLASSES_ROOT. The Software\Classes
        /// and Software\Microsoft\Windows paths are opened under HKEY_LOCAL_MACHINE, and the
        /// Software\Microsoft\Installer path under each HKEY_USERS subkey.
        /// </summary>
        private const string REG_KEY_INSTALLER_FEATURES = "Installer\\Features";
        private const string REG_KEY_INSTALLER_UPGRADE_CODES = "Installer\\UpgradeCodes";
        /// <summary>
        /// This whole subtree is deleted from every HKEY_USERS subkey by
        /// removeInstallerEntriesFromRegistry.
        /// </summary>
        private const string REG_KEY_GARRALIN_CALDERA = "Software\\ZenreVex";
        private const string REG_KEY_MS_INSTALLER_PRODUCTS = "Software\\Microsoft\\Installer\\Products";
        private const string REG_KEY_CLASSES_INSTALLER_PRODUCTS = "Software\\Classes\\Installer\\Products";
        private const string REG_KEY_CLASSES_INSTALLER_FEATURES = "Software\\Classes\\Installer\\Features";
        private const string REG_KEY_CLASSES_INSTALLER_UPGRADE_CODES = "Software\\Classes\\Installer\\UpgradeCodes";
        private const string REG_KEY_WINDOWS_UNINSTALL = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string REG_KEY_WINDOWS_INSTALLER_UPGRADE_CODES = "Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes";
        private const string REG_KEY_WINDOWS_INSTALLER_USER_DATA = "Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData";

        /// <summary>
        /// Subkey under the Excel Addins key. It is deleted from HKEY_LOCAL_MACHINE and each user
        /// hive, but only after the COM add-in DLL was found on disk.
        /// </summary>
        private const string REG_KEY_COM_ADDIN = "_SPGMISFToolkitComAddin.AddinModule";

        private const string REGISTRATION_EXE = "TalvelixRegisterAddin.exe";
        private const string REGISTRATION_FOLDER = "Registration";

        /// <summary>
        /// Compared case-insensitively with the ProductName of installer product keys and with the
        /// DisplayName of Uninstall entries. It is also the name of the data folder under
        /// Documents.
        /// </summary>
        private const string PRODUCT_NAME = "MITEZA Securities Finance Toolkit";
        private const string XLL_NAME = "SPGMISFToolkitAddin.xll";
        private const string RTD_SERVER_NAME = "SPGMISFToolkitRtdServer.dll";
        private const string COM_ADDIN_NAME = "SPGMISFToolkitComAddin.dll";
        private const string ADXLOADER_NAME = "adxloader.dll";
        private const string ALLUSERS = "allusers";
        /// <summary>
        /// Relative to a Start menu root. deleteProgramMenuEntries tries the all-users Start menu
        /// first and the current user's only when that fails.
        /// </summary>
        private const string PROGRAM_MENU_FOLDER = @"Programs\MITEZA Securities Finance Toolkit";
        /// <summary>
        /// Set inside a finally block, so it becomes true even when initialise throws while reading
        /// the Products keys.
        /// </summary>
        private static bool m_initialised = false;
        /// <summary>
        /// Names of the subkeys under HKEY_CLASSES_ROOT\Installer\Products whose ProductName
        /// matches. They are needed after those keys are deleted, to find the matching Features and
        /// UpgradeCodes entries.
        /// </summary>
        private static List<string> m_classRootProductCodeKeyNames;
        /// <summary>
        /// Same as above, but read from HKEY_LOCAL_MACHINE\Software\Classes\Installer\Products and
        /// applied to the HKEY_LOCAL_MACHINE installer keys.
        /// </summary>
        private static List<string> m_localMachineProductCodeKeyNames;
        /// <summary>
        /// File names matching this pattern are generated files and are deleted even when user
        /// files are kept. Every other name counts as a user file. Because the pattern is anchored
        /// with [0-9]*, both AddinLog_12.txt and AddinLog_.txt match, while Old_Preferences.xml
        /// does not match and is kept.
        /// </summary>
        private static Regex m_systemFileNamePattern = new Regex(@"^(AddinLog_[0-9]*\.txt|ApplicationLog_[0-9]*\.txt|DataUpdateInfo\.xml|field_config\.bin|Preferences\.xml)$", RegexOptions.IgnoreCase);
        #endregion // Constants

        #region Delegates

        /// <summary>
        /// The empty delegate means the event can be raised without a null check even when nobody
        /// subscribes. The sender is always null; the message and severity travel in the event
        /// args.
        /// </summary>
        public static event EventHandler<CleanUpHelperEventArgs> CleanUpHelperEvent = delegate { };

        #endregion // Delegates

        #region Methods

        /// <summary>
        /// Kernel32 writes the SysWOW64 path into the buffer and returns its length. It returns 0
        /// when it fails, as it does on 32-bit Windows, which is how Is64BitOs tells the two apart.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern int GetSystemWow64Directory(
            [MarshalAs(UnmanagedType.LPStr)][In][Out] StringBuilder lpBuffer,
            [MarshalAs(UnmanagedType.U4)] uint size);

        /// <summary>
        /// Returns true only when Excel processes were still running at the last check and the user
        /// chose Cancel. Each Retry takes a fresh process snapshot. Returns false at once, without
        /// any dialog, when Excel is not running.
        /// </summary>
        public static bool excelIsRunning()
        {
            var processesFound = Process.GetProcessesByName(EXCEL_PROCESS_NAME);
            var stopRetrying = false;
            while (processesFound.Length > 0 & !stopRetrying)
            {
                if (MessageBox.Show(EXCEL_RUNNING_MESSAGE, EXCEL_RUNNING_CAPTION, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                {
                    processesFound = Process.GetProcessesByName(EXCEL_PROCESS_NAME);
                }
                else
                {
                    stopRetrying = true;
                }
            }
            return processesFound.Length > 0;
        }

        /// <summary>
        /// Removes Active Setup keys. Per-key failures are reported inside the helpers, so the
        /// [FINISHED] message is always sent.
        /// </summary>
        public static void unregisterActiveSetup(bool isTestMode)
        {
            var eventMessage = "Removing ActiveSetup registry entries";
            notifyEventStep(eventMessage, true);
            //  ActiveSetup component
            removeActiveSetupEntriesFromRegistry(isTestMode);
            notifyEventStep(eventMessage, false);
        }
        /// <summary>
        /// Covers every Excel version found in the type library registry and every loaded user
        /// hive; HKEY_LOCAL_MACHINE is not touched.
        /// </summary>
        public static void unregisterXLL(bool isTestMode)
        {
            var eventMessage = "Unregistering Excel Addin";
            notifyEventStep(eventMessage, true);
            //  Excel component
            removeXLLEntriesFromRegistry(isTestMode);
            notifyEventStep(eventMessage, false);
        }

        /// <summary>
        /// rtdServerPath is a folder, and RTD_SERVER_NAME is appended to it;
        /// getInstalledRtdServerLocation can supply it. A null or empty path is reported as a
        /// failure, not thrown.
        /// </summary>
        public static void unregisterRTD(bool isTestMode, string rtdServerPath)
        {
            var eventMessage = "Unregistering RTD Server";
            notifyEventStep(eventMessage, true);
            //  RTD component
            unregisterComComponent(isTestMode, rtdServerPath, RTD_SERVER_NAME);
            notifyEventStep(eventMessage, false);
        }

        /// <summary>
        /// The Addins registry keys are removed only when unregisterComComponent returns true. That
        /// happens when the DLL exists at comAddinPath, including in test mode. It does not happen
        /// when the DLL is missing or unregistering it throws.
        /// </summary>
        public static void unregisterCOMAddin(bool isTestMode, string comAddinPath)
        {
            var eventMessage = "Unregistering Navigator";
            notifyEventStep(eventMessage, true);
            //  Com add-in component
            var registeredNavigator = unregisterComComponent(isTestMode, comAddinPath, COM_ADDIN_NAME);
            if (registeredNavigator)
            {
                removeComAddinEntriesFromRegistry(isTestMode);
            }
            notifyEventStep(eventMessage, false);
        }

        /// <summary>
        /// Returns false only when removeInstallerEntriesFromRegistry catches an exception itself.
        /// Failures caught inside deleteRegistrySubKey are reported and set HasFails, but they
        /// leave this result true.
        /// </summary>
        public static bool unregisterInstallerDatabase(bool isTestMode)
        {
            var eventMessage = "Unregistering installer database";
            notifyEventStep(eventMessage, true);
            var registryCleaned = removeInstallerEntriesFromRegistry(isTestMode);
            notifyEventStep(eventMessage, false);
            return registryCleaned;
        }

        /// <summary>
        /// Deletes the folder recursively. A folder that does not exist is skipped without any
        /// message, and a failure is reported as FAIL without stopping the step.
        /// </summary>
        public static void deleteProgramFilesToolkitFolder(bool isTestMode, string programFilesFolder)
        {
            var eventMessage = "Deleting Program files";
            notifyEventStep(eventMessage, true);
            try
            {
                if (Directory.Exists(programFilesFolder))
                {
                    notifyCallerOfAction(String.Format("Deleting folder: {0}", programFilesFolder), DataModel.MessageType.INFO);
                    if (!isTestMode)
                    {
                        Directory.Delete(programFilesFolder, true);
                    }
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(String.Format("Unable to delete the Program Files folder: {0}", x.Message), DataModel.MessageType.FAIL);
            }
            notifyEventStep(eventMessage, false);
        }

        /// <summary>
        /// Only one Start menu location is cleaned. When the all-users folder exists, the per-user
        /// folder is never checked. The "not found" message names the per-user path, because that
        /// is the last one tried.
        /// </summary>
        public static void deleteProgramMenuEntries(bool isTestMode)
        {
            var eventMessage = "Deleting Start Menu entries";
            notifyEventStep(eventMessage, true);
            try
            {
                // An exception thrown while deleting this location goes to the catch below, so the
                // per-user location is not tried after it.
                var startLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), PROGRAM_MENU_FOLDER);
                var startMenuFound = deleteSpecifiedStartMenu(isTestMode, startLocation);
                if (!startMenuFound)
                {
                    startLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), PROGRAM_MENU_FOLDER);
                    startMenuFound = deleteSpecifiedStartMenu(isTestMode, startLocation);
                }
                if (!startMenuFound)
                {
                    notifyCallerOfAction(String.Format("Folder not found: {0}", startLocation), DataModel.MessageType.INFO);
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(String.Format("Failed to delete start menu entries: {0}", x.Message), DataModel.MessageType.FAIL);
            }
            notifyEventStep(eventMessage, false);
        }

        /// <summary>
        /// Always deletes this Documents subfolder completely, because deleteDataFiles is called
        /// with saveUserFiles false.
        /// </summary>
        public static void deleteMyDocumentsAddinExpressFolder(bool isTestMode)
        {
            var eventMessage = "Deleting Navigator loader logs";
            notifyEventStep(eventMessage, true);
            try
            {
                deleteDataFiles(false, "Add-in Express", isTestMode);
            }
            catch (Exception x)
            {
                notifyCallerOfAction(String.Format("Unable to delete the Navigator loader logs: {0}", x.Message), DataModel.MessageType.FAIL);
            }
            notifyEventStep(eventMessage, false);
        }
        /// <summary>
        /// When saveUserFiles is true, only the files matching m_systemFileNamePattern are deleted,
        /// plus any folders left empty. When it is false, the whole folder under Documents is
        /// removed.
        /// </summary>
        public static void deleteMyDocumentsToolkitFolder(bool isTestMode, bool saveUserFiles)
        {
            var eventMessage = "Deleting Navigator data files";
            notifyEventStep(eventMessage, true);
            try
            {
                deleteDataFiles(saveUserFiles, PRODUCT_NAME, isTestMode);
            }
            catch (Exception x)
            {
                notifyCallerOfAction(String.Format("Unable to delete the Navigator data files: {0}", x.Message), DataModel.MessageType.FAIL);
            }
            notifyEventStep(eventMessage, false);
        }

        public static bool Is64BitOs()
        {
            // If the OS is 64 bit this returns the location of the Windows\SysWOW64 
            // directory else it returns 0
            StringBuilder stringBuilder = new StringBuilder(256);
            int getSystemWow64DirectoryResult =
                GetSystemWow64Directory(stringBuilder, (uint)stringBuilder.Length);
            return getSystemWow64DirectoryResult != 0;
        }

        /// <summary>
        /// Searches the subkey names of HKEY_CLASSES_ROOT\Installer\Assemblies for one ending in
        /// the RTD server DLL name. Each '|' is turned into a backslash before the folder is taken:
        /// C:|App|SPGMISFToolkitRtdServer.dll becomes C:\App\SPGMISFToolkitRtdServer.dll and then
        /// C:\App. When several names match, the last one wins. Returns null when none match, or
        /// when any exception, including one from a missing Assemblies key, is caught and reported.
        /// </summary>
        public static string getInstalledRtdServerLocation()
        {
            string directoryName = null;
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(@"Installer\Assemblies", false))
                {
                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        if (subKeyName.EndsWith(RTD_SERVER_NAME, StringComparison.InvariantCultureIgnoreCase))
                        {
                            directoryName = subKeyName.Replace("|", "\\");
                            directoryName = Path.GetDirectoryName(directoryName);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction("An error occurred while trying to obtain the RTD server path: " + x.Message, DataModel.MessageType.FAIL);
            }
            return directoryName;
        }
        /// <summary>
        /// Set to true by notifyCallerOfAction for FAIL and ERROR messages. Only initialise resets
        /// it.
        /// </summary>
        public static bool HasFails { get; set; }

        /// <summary>
        /// Must run before removeInstallerEntriesFromRegistry deletes the Products keys, because
        /// the product names are read from those keys. Resets HasFails for the new run. In test
        /// mode the keys are opened read-only. Exceptions are not caught here and reach the caller,
        /// although m_initialised is still set.
        /// </summary>
        public static void initialise(bool isTestMode)
        {
            try
            {
                HasFails = false;
                using (var productsKey = Registry.ClassesRoot.OpenSubKey(REG_KEY_INSTALLER_PRODUCTS, !isTestMode))
                {
                    m_classRootProductCodeKeyNames = findProductCodeKeyNames(productsKey);
                }
                using (var productsKey = Registry.LocalMachine.OpenSubKey(REG_KEY_CLASSES_INSTALLER_PRODUCTS, !isTestMode))
                {
                    m_localMachineProductCodeKeyNames = findProductCodeKeyNames(productsKey);
                }
            }
            finally
            {
                m_initialised = true;
            }
        }
        #region Private methods

        /// <summary>
        /// Returns true once the DLL file is found and, outside test mode, unregistered without an
        /// exception. An exception from the unregistration is reported and leaves the result false,
        /// because the flag assignment below it is skipped. A null or empty folder and a missing
        /// file are each reported as FAIL.
        /// </summary>
        private static bool unregisterComComponent(bool isTestMode, string componentPath, string componentName)
        {
            bool componentFound = false;
            try
            {
                if (!string.IsNullOrEmpty(componentPath))
                {
                    componentPath = Path.Combine(componentPath, componentName);
                    if (File.Exists(componentPath))
                    {
                        notifyCallerOfAction(String.Format("Unregistering the COM component at the following location: {0}", componentPath), DataModel.MessageType.INFO);
                        if (!isTestMode)
                        {
                            // Whatever the proxy loads lives in this separate AppDomain, and
                            // unloading the domain releases it. The finally block unloads the
                            // domain even when UnregisterAssembly throws, before the outer catch
                            // reports the error.
                            AppDomain newDomain = AppDomain.CreateDomain("TalvelixToolkitCleanup");
                            var proxy = (DomainProxy)newDomain.CreateInstanceAndUnwrap(
                                Assembly.GetExecutingAssembly().FullName,
                                typeof(DomainProxy).FullName);
                            try
                            {
                                proxy.UnregisterAssembly(componentPath);
                            }
                            finally
                            {
                                AppDomain.Unload(newDomain);
                            }
                        }
                        componentFound = true;
                    }
                    else
                    {
                        notifyCallerOfAction(String.Format("Unable to locate the COM component at the specified location: {0}", componentPath), DataModel.MessageType.FAIL);
                    }
                }
                else
                {
                    notifyCallerOfAction(String.Format("Unable to locate the COM component at the specified location: <NULL>"), DataModel.MessageType.FAIL);
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction("An error occurred while unregistering the COM component: " + x.Message, DataModel.MessageType.FAIL);
            }
            return componentFound;
        }

        /// <summary>
        /// Walks depth-first, so child folders are emptied and removed before the emptiness check
        /// on this folder runs. A failure on a single file is reported and the walk goes on.
        /// Exceptions from listing a folder or deleting one are not caught here and reach
        /// deleteDataFiles' caller.
        /// </summary>
        private static void deleteFolderAndContents(string folderName, bool isTestMode)
        {
            foreach (string s in Directory.GetDirectories(folderName))
            {
                deleteFolderAndContents(s, isTestMode);
            }
            foreach (string file in Directory.GetFiles(folderName))
            {
                string fileName = Path.GetFileName(file);
                // A false result means the name matched the generated-file pattern, so the file is
                // deleted.
                if (preserveFile(fileName) == false)
                {
                    notifyCallerOfAction(string.Format("Deleting file: {0}", file), DataModel.MessageType.INFO);
                    if (!isTestMode)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception x)
                        {
                            notifyCallerOfAction(string.Format("Failed to delete {0}: {1}", file, x.Message), DataModel.MessageType.FAIL);
                        }
                    }
                }
                else //Preserve file
                {
                    notifyCallerOfAction(string.Format("User file is preserved: {0}", file), DataModel.MessageType.INFO);
                }
            }
            // A folder is only removed once it holds no files or folders, so preserved user files
            // keep their folder and its parents. In test mode nothing is deleted, so only folders
            // that were already empty are reported.
            if (Directory.GetFileSystemEntries(folderName).Length == 0)
            {
                notifyCallerOfAction(String.Format("Deleting folder: {0}", folderName), DataModel.MessageType.INFO);
                if (!isTestMode)
                {
                    Directory.Delete(folderName);
                }
            }
        }

        /// <summary>
        /// For example, Preferences.xml or ApplicationLog_3.txt returns false and is deleted, while
        /// Favourites.xml returns true and is kept.
        /// </summary>
        private static bool preserveFile(string fileName)
        {
            return !m_systemFileNamePattern.IsMatch(fileName);
        }

        /// <summary>
        /// Reads the version subkeys of the type library registered under this GUID in
        /// HKEY_CLASSES_ROOT\TypeLib. It keeps only those whose 0\win32 default value names an
        /// existing file. Each subkey's default caption is then reduced to its leading integer; for
        /// example, "Microsoft Excel 16.0 Object Library" becomes "16.0", which splits to "16" and
        /// gives 16. Versions below 9 are dropped. Any exception ends the scan, and the versions
        /// collected so far are returned; a missing TypeLib key gives an empty list.
        /// </summary>
        private static List<int> getInstalledExcelVersions()
        {
            string caption = string.Empty;
            List<int> versionList = new List<int>();
            try
            {
                var libraryGuid = "{00020813-0000-0000-C000-000000000046}";
                using (var typeLibKey = Registry.ClassesRoot.OpenSubKey("TypeLib\\" + libraryGuid, false))
                {
                    if (typeLibKey != null)
                    {
                        var versionKeyNames = typeLibKey.GetSubKeyNames();
                        for (var i = 0; i < versionKeyNames.Length; i++)
                        {
                            using (var pathKey = typeLibKey.OpenSubKey(versionKeyNames[i] + @"\0\win32", false))
                            {
                                if (pathKey != null)
                                {
                                    var path = (string)pathKey.GetValue(string.Empty, string.Empty);
                                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                                    {
                                        using (var captionKey = typeLibKey.OpenSubKey(versionKeyNames[i], false))
                                        {
                                            if (captionKey != null)
                                            {
                                                caption = (string)captionKey.GetValue(string.Empty, string.Empty);
                                                caption = caption.Replace("Microsoft Excel", string.Empty);
                                                caption = caption.Replace("Object Library", string.Empty);
                                                caption = caption.Trim();
                                                if (!string.IsNullOrEmpty(caption))
                                                {
                                                    var version = 0;
                                                    // The invariant decimal separator is '.'. A caption
                                                    // such as "15" becomes "15.0", so the split below
                                                    // always has a first part to parse.
                                                    if (caption.IndexOf(System.Globalization.NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) == -1)
                                                    {
                                                        caption += System.Globalization.NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + "0";
                                                    }
                                                    var versionParts = caption.Split(System.Globalization.NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0]);
                                                    try
                                                    {
                                                        // A caption with no leading number makes Convert
                                                        // throw. The version then stays 0 and the check
                                                        // below drops it.
                                                        version = Convert.ToInt32(versionParts[0]);
                                                    }
                                                    catch { }
                                                    if (version >= 9)
                                                    {
                                                        versionList.Add(version);
                                                    }
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                continue;
                            }
                        }
                    }
                }
            }
            catch{}
            return versionList;
        }

        /// <summary>
        /// Reads the default value of HKEY_CLASSES_ROOT\Excel.Application\CurVer and strips its
        /// prefix, so "Excel.Application.16" gives "16". Returns null after reporting FAIL when the
        /// key is absent or the value is empty. An absent Excel.Application key makes the chained
        /// OpenSubKey throw, which is reported as well.
        /// </summary>
        private static string getCurrentExcelVersion()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey("Excel.Application").OpenSubKey("CurVer");
            }
            catch (Exception x)
            {
                notifyCallerOfAction("Could not open the ClassesRoot.[Excel.Application].CurrVer key" + x.Message, DataModel.MessageType.FAIL);
            }
            if (key != null)
            {                    
                string version = Convert.ToString(key.GetValue(string.Empty));
                if (version.Length > 0)
                {
                    version = version.Replace("Excel.Application.", string.Empty);
                    notifyCallerOfAction(String.Format("Excel version {0} detected", version), DataModel.MessageType.INFO);
                    return version;
                }
            }
            notifyCallerOfAction("Unable to detect Excel version", DataModel.MessageType.FAIL);
            return null;
        }

        /// <summary>
        /// Both messages are INFO, so the brackets never set HasFails. For example: "[STARTING] -
        /// Deleting Program files..." and then "[FINISHED] - Deleting Program files".
        /// </summary>
        private static void notifyEventStep(string eventMessage, bool isEventStart)
        {
            if (isEventStart)
            {
                notifyCallerOfAction(String.Format("[STARTING] - {0}...", eventMessage), DataModel.MessageType.INFO);
            }
            else
            {
                notifyCallerOfAction(String.Format("[FINISHED] - {0}", eventMessage), DataModel.MessageType.INFO);
            }
        }

        /// <summary>
        /// Failures on a single key are caught in deleteRegistrySubKey, so the loop over user hives
        /// keeps going. The catch here only sees failures while listing HKEY_USERS.
        /// </summary>
        private static void removeActiveSetupEntriesFromRegistry(bool isTestMode)
        {
            try
            {
                deleteRegistrySubKey(Registry.LocalMachine, null, REG_KEY_ACTIVE_SETUP_REG, isTestMode);
                deleteRegistrySubKey(Registry.LocalMachine, null, REG_KEY_ACTIVE_SETUP_UNREG, isTestMode);
                foreach (string subKeyName in Registry.Users.GetSubKeyNames())
                {
                    deleteRegistrySubKey(Registry.Users, subKeyName, REG_KEY_ACTIVE_SETUP_REG, isTestMode);
                    deleteRegistrySubKey(Registry.Users, subKeyName, REG_KEY_ACTIVE_SETUP_UNREG, isTestMode);
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(string.Format("Failure deleting Active Setup key: {0}", x.Message), DataModel.MessageType.FAIL);
            }
        }

        /// <summary>
        /// Each user hive is combined with each installed version. When getInstalledExcelVersions
        /// finds no versions, nothing is changed.
        /// </summary>
        private static void removeXLLEntriesFromRegistry(bool isTestMode)
        {
            try
            {
                var versionList = getInstalledExcelVersions();
                foreach (string subKeyName in Registry.Users.GetSubKeyNames())
                {
                    foreach (int version in versionList)
                    {
                        var adminOptionsKey = string.Format(REG_KEY_VERSION_OPTIONS, version);
                        deleteXLLRegistryValue(subKeyName, adminOptionsKey, XllEntryType.Options, isTestMode);
                        var addInManagerKey = string.Format(REG_KEY_VERSION_ADDIN_MANAGER, version);
                        deleteXLLRegistryValue(subKeyName, addInManagerKey, XllEntryType.AddinManager, isTestMode);
                    }
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(string.Format("Failure deleting XLL registry value: {0}", x.Message), DataModel.MessageType.FAIL);
            }
        }
        /// <summary>
        /// The HKEY_LOCAL_MACHINE call passes the Addins path as the intermediate key. The per-user
        /// call joins both parts into one relative path under each hive, so both delete the same
        /// subkey tree.
        /// </summary>
        private static void removeComAddinEntriesFromRegistry(bool isTestMode)
        {
            try
            {
                deleteRegistrySubKey(Registry.LocalMachine, REG_KEY_ADDINS, REG_KEY_COM_ADDIN, isTestMode);
                foreach (string subKeyName in Registry.Users.GetSubKeyNames())
                {
                    var key = string.Format("{0}\\{1}", REG_KEY_ADDINS, REG_KEY_COM_ADDIN);
                    deleteRegistrySubKey(Registry.Users, subKeyName, key, isTestMode);
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(string.Format("Failure deleting Navigator registry value: {0}", x.Message), DataModel.MessageType.FAIL);
            }
        }

        /// <summary>
        /// Works through HKEY_CLASSES_ROOT, then HKEY_USERS, then HKEY_LOCAL_MACHINE. Products,
        /// Features and UpgradeCodes are matched against the code lists saved by initialise,
        /// because once a Products key is gone its ProductName cannot be read. Per-user product
        /// keys and Uninstall entries are matched by name instead. An exception not caught by a
        /// helper, such as one from a missing Products or Features key, skips every remaining step
        /// and makes the method return false.
        /// </summary>
        private static bool removeInstallerEntriesFromRegistry(bool isTestMode)
        {
            bool cleanedSuccessfully = true;
            try
            {
                if (!m_initialised)
                    initialise(isTestMode);
                notifyCallerOfAction("Processing HKEY_CLASSES_ROOT", DataModel.MessageType.INFO);
                using (var productsKey = Registry.ClassesRoot.OpenSubKey(REG_KEY_INSTALLER_PRODUCTS, !isTestMode))
                {
                    // Only subkeys named in the saved list are deleted, whether or not they still
                    // exist by the time the list is checked again.
                    foreach (var subKeyName in productsKey.GetSubKeyNames())
                    {
                        if (m_classRootProductCodeKeyNames.Contains(subKeyName))
                        {
                            deleteRegistrySubKey(productsKey, subKeyName, isTestMode);
                        }
                    }
                }

                using (var featuresKey = Registry.ClassesRoot.OpenSubKey(REG_KEY_INSTALLER_FEATURES, !isTestMode))
                {
                    foreach (var subKeyName in featuresKey.GetSubKeyNames())
                    {
                        if (m_classRootProductCodeKeyNames.Contains(subKeyName))
                        {
                            deleteRegistrySubKey(featuresKey, subKeyName, isTestMode);
                        }
                    }
                }
                // UpgradeCodes subkeys hold values named after product codes. Passing true deletes
                // any subkey that lists a matched code, together with everything else it holds.
                using (var upgradeCodesKey = Registry.ClassesRoot.OpenSubKey(REG_KEY_INSTALLER_UPGRADE_CODES, !isTestMode))
                {
                    deleteCodeValues(isTestMode, m_classRootProductCodeKeyNames, upgradeCodesKey, true);
                }
                notifyCallerOfAction("Processing HKEY_USERS", DataModel.MessageType.INFO);
                // In each user hive, the subtree below is deleted, and then at most one per-user
                // product key whose ProductName matches.
                foreach (var subKeyName in Registry.Users.GetSubKeyNames())
                {
                    using (var userKey = Registry.Users.OpenSubKey(subKeyName, !isTestMode))
                    {
                        deleteRegistrySubKey(userKey, REG_KEY_GARRALIN_CALDERA, isTestMode);
                    }
                    using (var userHiveKey = Registry.Users.OpenSubKey(subKeyName))
                    using (var userProductsKey = userHiveKey.OpenSubKey(REG_KEY_MS_INSTALLER_PRODUCTS, !isTestMode))
                    {
                        deleteProductsSubKey(userProductsKey, isTestMode);
                    }
                }
                notifyCallerOfAction("Processing HKEY_LOCALMACHINE", DataModel.MessageType.INFO);
                using (var productsKey = Registry.LocalMachine.OpenSubKey(REG_KEY_CLASSES_INSTALLER_PRODUCTS, !isTestMode))
                {
                    foreach (var subKeyName in productsKey.GetSubKeyNames())
                    {
                        if (m_localMachineProductCodeKeyNames.Contains(subKeyName))
                        {
                            deleteRegistrySubKey(productsKey, subKeyName, isTestMode);
                        }
                    }
                }
                using (var featuresKey = Registry.LocalMachine.OpenSubKey(REG_KEY_CLASSES_INSTALLER_FEATURES, !isTestMode))
                {
                    foreach (var subKeyName in featuresKey.GetSubKeyNames())
                    {
                        if (m_localMachineProductCodeKeyNames.Contains(subKeyName))
                        {
                            deleteRegistrySubKey(featuresKey, subKeyName, isTestMode);
                        }
                    }
                }
                using (var upgradeCodesKey = Registry.LocalMachine.OpenSubKey(REG_KEY_CLASSES_INSTALLER_UPGRADE_CODES, !isTestMode))
                {
                    deleteCodeValues(isTestMode, m_localMachineProductCodeKeyNames, upgradeCodesKey, true);
                }
                using (var winInstallerUpgradeCodesKey = Registry.LocalMachine.OpenSubKey(REG_KEY_WINDOWS_INSTALLER_UPGRADE_CODES, !isTestMode))
                {
                    deleteCodeValues(isTestMode, m_localMachineProductCodeKeyNames, winInstallerUpgradeCodesKey, true);
                }
                // For each child of UserData, every grandchild is passed to deleteCodeValues.
                // Inside it, subkeys named exactly like a saved product code are deleted, and
                // values with those names are removed from the remaining subkeys.
                using (var winInstallerUserDataKey = Registry.LocalMachine.OpenSubKey(REG_KEY_WINDOWS_INSTALLER_USER_DATA, !isTestMode))
                {
                    foreach (var n in winInstallerUserDataKey.GetSubKeyNames())
                    {
                        using (var productsKey = winInstallerUserDataKey.OpenSubKey(n, false))
                        {
                            if (productsKey != null)
                            {
                                foreach (var subKeyName in productsKey.GetSubKeyNames())
                                {
                                    using (var userProductsKey = productsKey.OpenSubKey(subKeyName, !isTestMode))
                                    {
                                        deleteCodeValues(isTestMode, m_localMachineProductCodeKeyNames, userProductsKey);
                                    }
                                }
                            }
                        }
                    }
                }
                // The match is recorded and the subkey is deleted only after its own handle has
                // been disposed at the end of the using block.
                using (var uninstallKey = Registry.LocalMachine.OpenSubKey(REG_KEY_WINDOWS_UNINSTALL, !isTestMode))
                {
                    if (uninstallKey != null)
                    {
                        foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                        {
                            bool matched = false;
                            using (var productUninstallKey = uninstallKey.OpenSubKey(subKeyName, !isTestMode))
                            {
                                if (productUninstallKey != null)
                                {
                                    string displayName = productUninstallKey.GetValue("DisplayName") as string;
                                    if (!string.IsNullOrEmpty(displayName)
                                        && displayName.Equals(PRODUCT_NAME, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        matched = true;
                                    }
                                }
                            }
                            if (matched)
                            {
                                deleteRegistrySubKey(uninstallKey, subKeyName, isTestMode);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                cleanedSuccessfully = false;
                notifyCallerOfAction(string.Format("Failure removing installation registry value: {0}", x.ToString()), DataModel.MessageType.FAIL);
            }
            return cleanedSuccessfully;
        }
        /// <summary>
        /// Same as the four-argument overload, with forceDeleteParent false: a subkey is removed
        /// only when its own name equals a product code.
        /// </summary>
        private static void deleteCodeValues(bool isTestMode, List<string> productCodeKeyNames, RegistryKey parentKey)
        {
            deleteCodeValues(isTestMode, productCodeKeyNames, parentKey, false);
        }
        /// <summary>
        /// For each subkey of parentKey, every value named after a listed product code is reported
        /// and, outside test mode, removed. With forceDeleteParent, a subkey that held any such
        /// value is then deleted whole. For example, UpgradeCodes\U1 holding values P1 (listed) and
        /// P2 is deleted together with P2. Without it, only a subkey whose name equals a listed
        /// code, compared case-sensitively, is deleted. A null parentKey does nothing.
        /// </summary>
        private static void deleteCodeValues(bool isTestMode, List<string> productCodeKeyNames, RegistryKey parentKey, bool forceDeleteParent)
        {
            if (parentKey != null)
            {
                foreach (string subKeyName in parentKey.GetSubKeyNames())
                {
                    var deleteParent = false;
                    RegistryKey key = parentKey.OpenSubKey(subKeyName, !isTestMode);
                    if (key.ValueCount > 0)
                    {
                        foreach (string productCodeValueName in productCodeKeyNames)
                        {
                            if (key.GetValue(productCodeValueName) != null)
                            {
                                deleteParent = true;
                                notifyCallerOfRegistryValueRemoval(string.Format(@"{0}\{1}", key.Name, productCodeValueName));
                                if (!isTestMode)
                                {
                                    key.DeleteValue(productCodeValueName, false);
                                }
                            }
                        }
                    }
                    if (forceDeleteParent && deleteParent)
                    {
                        notifyCallerOfRegistryKeyRemoval(key.Name);
                        if (!isTestMode)
                        {
                            parentKey.DeleteSubKeyTree(subKeyName, false);
                        }
                    }
                    else
                    {
                        foreach (string productCodeValueName in productCodeKeyNames)
                        {
                            if (productCodeValueName.Equals(subKeyName))
                            {
                                notifyCallerOfRegistryKeyRemoval(key.Name);
                                if (!isTestMode)
                                {
                                    parentKey.DeleteSubKeyTree(subKeyName, false);
                                }
                            }
                        }
                    }
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Returns the names of direct subkeys whose ProductName equals PRODUCT_NAME, ignoring
        /// case. A null key gives an empty list. Each match is reported, and the Contains check
        /// keeps every name only once.
        /// </summary>
        private static List<string> findProductCodeKeyNames(RegistryKey productsKey)
        {
            List<string> productCodeKeyNames = new List<string>();
            if (productsKey != null)
            {
                foreach (string subKeyName in productsKey.GetSubKeyNames())
                {
                    using (var productKey = productsKey.OpenSubKey(subKeyName, false))
                    {
                        if (productKey != null)
                        {
                            string productName = productKey.GetValue("ProductName") as string;
                            if (!string.IsNullOrEmpty(productName)
                                && productName.Equals(PRODUCT_NAME, StringComparison.InvariantCultureIgnoreCase))
                            {
                                notifyCallerOfAction("Found target product code key name: " + productKey.Name, DataModel.MessageType.INFO);
                                if (!productCodeKeyNames.Contains(subKeyName))
                                    productCodeKeyNames.Add(subKeyName);
                            }
                        }
                    }
                }
            }
            return productCodeKeyNames;
        }

        /// <summary>
        /// Deletes at most one subkey: the break stops the scan after the first one whose
        /// ProductName matches. A null key does nothing.
        /// </summary>
        private static void deleteProductsSubKey(RegistryKey productsKey, bool isTestMode)
        {
            if (productsKey != null)
            {
                foreach (string subKeyName in productsKey.GetSubKeyNames())
                {
                    using (var productKey = productsKey.OpenSubKey(subKeyName, !isTestMode))
                    {
                        if (productKey != null)
                        {
                            string productName = productKey.GetValue("ProductName") as string;
                            if (!string.IsNullOrEmpty(productName)
                                && productName.Equals(PRODUCT_NAME, StringComparison.InvariantCultureIgnoreCase))
                            {
                                deleteRegistrySubKey(productsKey, subKeyName, isTestMode);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes deletionSubKeyName directly under key, with no intermediate subkey.
        /// </summary>
        private static void deleteRegistrySubKey(RegistryKey key, string deletionSubKeyName, bool isTestMode)
        {
            deleteRegistrySubKey(key, null, deletionSubKeyName, isTestMode);
        }

        /// <summary>
        /// With an empty subKeyName it works on key itself; otherwise it opens key\subKeyName
        /// first. The target is probed by opening it, so an absent key produces no message at all.
        /// Only the intermediate key opened here is closed; the caller's key is left open.
        /// Exceptions are reported with their full text and not rethrown, so the callers' loops
        /// continue. For example, (HKEY_LOCAL_MACHINE, Addins path, add-in module name) deletes
        /// that module subtree and reports its full path.
        /// </summary>
        private static void deleteRegistrySubKey(RegistryKey key, string subKeyName, string deletionSubKeyName, bool isTestMode)
        {
            try
            {
                var subKey = string.IsNullOrEmpty(subKeyName) ? key : key.OpenSubKey(subKeyName, !isTestMode);
                if (subKey != null)
                {
                    var deletionKey = subKey.OpenSubKey(deletionSubKeyName, !isTestMode);
                    if (deletionKey != null)
                    {
                        deletionKey.Close();
                        if (!isTestMode)
                        {
                            subKey.DeleteSubKeyTree(deletionSubKeyName);
                        }
                        notifyCallerOfRegistryKeyRemoval(string.Format(@"{0}\{1}", subKey.Name, deletionSubKeyName));
                    }
                    if (subKey != key)
                    {
                        subKey.Close();
                    }
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(string.Format("Failure deleting registry key: {0}", x.ToString()), DataModel.MessageType.FAIL);
            }
        }

        private static void deleteXLLRegistryValue(
            string userKeyName,
            string subKeyName,
            XllEntryType entryType,
            bool isTestMode)
        {
            try
            {
                RegistryKey key = null;
                bool keyChanged = false;
                if (Registry.Users.OpenSubKey(userKeyName, !isTestMode) != null)
                {
                    key = Registry.Users.OpenSubKey(userKeyName, !isTestMode);
                    if (key != null)
                    {
                        key = key.OpenSubKey(subKeyName, !isTestMode);
                    }
                    if (key != null)
                    {
                        if (entryType == XllEntryType.Options)
                        {
                            string[] valueNames = key.GetValueNames();
                            // Sorting by length and then name keeps the kept OPEN entries in number
                            // order (OPEN2 before OPEN10), so renumbering keeps their load order.
                            Array.Sort(valueNames, (a, b) => a.Length != b.Length ? a.Length - b.Length : string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
                            List<string> retainedValues = new List<string>();
                            List<string> retainedNames = new List<string>();
                            // check the values to see if any are the toolkit's .xll entries
                            for (int i = 0; i < valueNames.Length; i++)
                            {
                                // Matches names starting with OPEN in any case, such as Open1,
                                // which still holds a loaded add-in path here.
                                if (valueNames[i].IndexOf("OPEN", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    object val = key.GetValue(valueNames[i]);
                                    if (val.ToString().IndexOf(XLL_NAME, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                    {
                                        if (!isTestMode)
                                        {
                                            key.DeleteValue(valueNames[i]);
                                        }
                                        keyChanged = true;
                                        notifyCallerOfAction(string.Format("Deleted value {0}\\{1}: {2}", key.Name, valueNames[i], val.ToString()), DataModel.MessageType.INFO);
                                    }
                                    else
                                    {
                                        retainedValues.Add(val.ToString());
                                        retainedNames.Add(valueNames[i]);
                                        notifyCallerOfAction("Retained value for reordering " + valueNames[i] + " - " + val.ToString(), DataModel.MessageType.INFO);
                                    }
                                }
                            }
                            // Renumbering runs only when something was removed and something
                            // remains. Otherwise the existing numbering is left as it is.
                            if (keyChanged && retainedValues.Count > 0)
                            {
                                // reorder other addin entries to avoid breaking the Open sequence      
                                string newKeyName;
                                List<string> newKeyNames = new List<string>();
                                for (int i = 0; i < retainedValues.Count; i++)
                                {
                                    // The first retained value takes the bare name OPEN, and later
                                    // ones take OPEN1, OPEN2 and so on.
                                    if (i == 0)
                                        newKeyName = "OPEN";
                                    else
                                        newKeyName = "OPEN" + i.ToString();
                                    newKeyNames.Add(newKeyName);

                                    if (!isTestMode)
                                    {
                                        key.SetValue(newKeyName, retainedValues[i]);
                                    }
                                    notifyCallerOfAction("Reordered value " + key.Name + " - " + newKeyName + ": " + retainedValues[i], DataModel.MessageType.INFO);
                                }
                                foreach (string retainedName in retainedNames)
                                {
                                    // The comparison ignores case because registry value names do.
                                    // An old Open1 that has just been rewritten as OPEN1 is
                                    // therefore not deleted.
                                    if (!newKeyNames.Exists(n => string.Equals(n, retainedName, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        if (!isTestMode)
                                        {
                                            key.DeleteValue(retainedName, false);
                                        }
                                        notifyCallerOfRegistryValueRemoval(string.Format(@"{0}\{1}", key.Name, retainedName));
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (string valueName in key.GetValueNames())
                            {
                                if (valueName.EndsWith(XLL_NAME, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    notifyCallerOfRegistryValueRemoval(string.Format(@"{0}\{1}", key.Name, valueName));
                                    if (!isTestMode)
                                    {
                                        key.DeleteValue(valueName);
                                    }
                                }
                            }
                        }
                        key.Close();
                    }
                }
            }
            catch (Exception x)
            {
                notifyCallerOfAction(string.Format("Failure deleting registry key: {0}", x.ToString()), DataModel.MessageType.FAIL);
            }
        }

        /// <summary>
        /// Sets HasFails for FAIL or ERROR severities, which is never cleared here, and raises
        /// CleanUpHelperEvent synchronously with a null sender.
        /// </summary>
        private static void notifyCallerOfAction(string message, DataModel.MessageType severity)
        {
            if (severity == DataModel.MessageType.FAIL
                || severity == DataModel.MessageType.ERROR)
            {
                HasFails = true;
            }
            CleanUpHelperEventArgs e = new CleanUpHelperEventArgs(message, severity);
            CleanUpHelperEvent(null, e);
        }

        private static void notifyCallerOfRegistryKeyRemoval(string keyName)
        {
            notifyCallerOfAction(string.Format("Registry Key Deleted: {0}", keyName), DataModel.MessageType.INFO);
        }

        private static void notifyCallerOfRegistryValueRemoval(string valueName)
        {
            notifyCallerOfAction(string.Format("Registry Value Deleted: {0}", valueName), DataModel.MessageType.INFO);
        }

        /// <summary>
        /// Works on a folder under the user's Documents (Personal) folder. A missing folder is
        /// reported as INFO, not FAIL. A failed full deletion is reported here. Errors from the
        /// file-by-file walk that are not caught per file reach the public caller's catch.
        /// </summary>
        private static void deleteDataFiles(bool saveUserFiles, string folderName, bool isTestMode)
        {
            string toolkitFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folderName);
            if (Directory.Exists(toolkitFolder))
            {
                if (saveUserFiles == true) //User's settings and favourites are saved in the folder
                {
                    deleteFolderAndContents(toolkitFolder, isTestMode);
                }
                else //All files and folders for Toolkit are entirely deleted
                {
                    notifyCallerOfAction(String.Format("Deleting folder: {0}", toolkitFolder), DataModel.MessageType.INFO);
                    if (!isTestMode)
                    {
                        try
                        {
                            Directory.Delete(toolkitFolder, true);
                        }
                        catch (Exception x)
                        {
                            notifyCallerOfAction(string.Format("Failed to delete {0}: {1}", toolkitFolder, x.Message), DataModel.MessageType.FAIL);
                        }
                    }
                }
            }
            else
            {
                notifyCallerOfAction("Unable to locate folder: " + toolkitFolder, DataModel.MessageType.INFO);
            }
        }

        /// <summary>
        /// Returns true whenever the folder exists, including in test mode, where nothing is
        /// deleted. The ".." path is the parent of the product folder, that is &lt;Start
        /// Menu&gt;\Programs, and it is deleted only when left empty. Exceptions are not caught
        /// here.
        /// </summary>
        private static bool deleteSpecifiedStartMenu(bool isTestMode, string startMenuLocation)
        {
            bool startMenuFound = false;
            if (Directory.Exists(startMenuLocation))
            {
                var startMenuParentFolder = Path.Combine(startMenuLocation, "..");
                notifyCallerOfAction(String.Format("Deleting entries at: {0}", startMenuLocation), DataModel.MessageType.INFO);
                if (!isTestMode)
                {
                    Directory.Delete(startMenuLocation, true);                              
                    if ((Directory.Exists(startMenuParentFolder)) && 
                        (Directory.GetFileSystemEntries(startMenuParentFolder).Length == 0))
                    {
                        Directory.Delete(startMenuParentFolder);             
                    }
                }
                startMenuFound = true;
            }
            return startMenuFound;
        }
        #endregion // Private methods

        #endregion // Methods

    }
}
