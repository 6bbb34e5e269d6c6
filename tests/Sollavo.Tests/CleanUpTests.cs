/*
 * Tests the uninstall clean-up helper against a seeded registry and documents folder, and also
 * checks a few small toolkit types. seed writes registry keys and files that look like an
 * installed toolkit next to unrelated entries. clean runs the helper's steps in a fixed order and
 * collects every report raised through its static event. The tests then compare the reports with
 * what is left behind. CleanUpHelper keeps its state in static members such as HasFails and the
 * event, and the seeded keys and folder are shared, so these tests rely on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Sollavo.LorvaLio;
using Sollavo.TorreVex;
using Sollavo.TorreVex.DataModel;
using Sollavo.TorreVex.ErrorHandler;
using Xunit;

namespace Sollavo.Tests
{
    public class CleanUpTests
    {
        /// <summary>
        /// The Active Setup key that unregisterActiveSetup is expected to remove.
        /// </summary>
        const string ActiveSetup = @"SOFTWARE\Microsoft\Active Setup\Installed Components\>ihsmarkitaddin";
        const string Product = "MITEZA Securities Finance Toolkit";

        static void seed()
        {
            Registry.LocalMachine.CreateSubKey(ActiveSetup).Close();
            // AB12 carries the toolkit's product name and CD34 does not. The real-mode test checks
            // that only the matching product and the entries tied to its code are removed.
            Registry.ClassesRoot.CreateSubKey(@"Installer\Products\AB12").SetValue("ProductName", Product);
            Registry.ClassesRoot.CreateSubKey(@"Installer\Products\CD34").SetValue("ProductName", "Another Product");
            Registry.ClassesRoot.CreateSubKey(@"Installer\Features\AB12").Close();
            Registry.ClassesRoot.CreateSubKey(@"Installer\UpgradeCodes\EF56").SetValue("ab12", ""); // Mono gives subkey names in lower case; value names keep theirs.
            // These empty parent keys are created so that the helper finds every location it
            // searches, even where there is nothing to delete.
            foreach (string key in new[] { @"Software\Classes\Installer\Products", @"Software\Classes\Installer\Features", @"Software\Classes\Installer\UpgradeCodes",
                                           @"Software\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes", @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData" })
            {
                Registry.LocalMachine.CreateSubKey(key).Close();
            }
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AB12").SetValue("DisplayName", Product);
            // A per-user key under a user SID in the Users hive, standing for settings left in
            // another user's profile.
            Registry.Users.CreateSubKey(@"S-1-5-21-7\Software\ZenreVex").SetValue("Proxy", "proxy:8080");
            Registry.Users.CreateSubKey(@"S-1-5-21-7\Software\Microsoft\Installer\Products\AB12").SetValue("ProductName", Product);

            Directory.CreateDirectory(SettingsTests.ToolkitFolder);
            // The log file is one the helper should delete. favourites.xml stands for a user file
            // that it should leave in place and report as preserved.
            File.WriteAllText(Path.Combine(SettingsTests.ToolkitFolder, "ApplicationLog_202650.txt"), "log");
            File.WriteAllText(Path.Combine(SettingsTests.ToolkitFolder, "favourites.xml"), "user");
        }

        /// <summary>
        /// The handler is removed in finally so that a failed assertion does not leave it attached
        /// to the static event, where it would keep collecting reports from later tests.
        /// unregisterInstallerDatabase is the only step whose result is checked.
        /// </summary>
        static List<CleanUpHelperEventArgs> clean(bool isTestMode)
        {
            List<CleanUpHelperEventArgs> reports = new List<CleanUpHelperEventArgs>();
            EventHandler<CleanUpHelperEventArgs> report = (sender, e) => reports.Add(e);
            CleanUpHelper.CleanUpHelperEvent += report;
            try
            {
                CleanUpHelper.initialise(isTestMode);
                CleanUpHelper.unregisterActiveSetup(isTestMode);
                Assert.True(CleanUpHelper.unregisterInstallerDatabase(isTestMode));
                CleanUpHelper.deleteMyDocumentsToolkitFolder(isTestMode, true);
            }
            finally
            {
                CleanUpHelper.CleanUpHelperEvent -= report;
            }
            return reports;
        }

        static bool exists(RegistryKey hive, string key)
        {
            // OpenSubKey gives null for an absent key, and the using block closes a key that was
            // found.
            using (RegistryKey found = hive.OpenSubKey(key)) return found != null;
        }

        [Fact]
        public void TestModeReportsAndChangesNothing()
        {
            seed();
            List<string> messages = clean(true).Select(e => e.Message).ToList();
            Assert.Contains("[STARTING] - Removing ActiveSetup registry entries...", messages);
            Assert.Contains(messages, m => m.StartsWith("Registry Key Deleted: ") && m.EndsWith(">ihsmarkitaddin"));
            // The product key is reported by the lower-case name the registry returns.
            Assert.Contains(messages, m => m.StartsWith("Registry Key Deleted: ") && m.EndsWith(@"\ab12"));
            Assert.Contains(messages, m => m.StartsWith("Deleting file: ") && m.EndsWith("ApplicationLog_202650.txt"));
            Assert.False(CleanUpHelper.HasFails);
            // In test mode every change is only reported, so the keys and the log file must all
            // still be there.
            Assert.True(exists(Registry.LocalMachine, ActiveSetup));
            Assert.True(exists(Registry.ClassesRoot, @"Installer\Products\AB12"));
            Assert.True(File.Exists(Path.Combine(SettingsTests.ToolkitFolder, "ApplicationLog_202650.txt")));
        }

        [Fact]
        public void RealModeRemovesTheToolkitAndKeepsUserFiles()
        {
            seed();
            List<CleanUpHelperEventArgs> reports = clean(false);
            Assert.DoesNotContain(reports, e => e.Severity == MessageType.FAIL);
            Assert.False(exists(Registry.LocalMachine, ActiveSetup));
            Assert.False(exists(Registry.ClassesRoot, @"Installer\Products\AB12"));
            // CD34 has another product name, so it must survive while AB12 and its linked feature,
            // upgrade-code and uninstall entries go.
            Assert.True(exists(Registry.ClassesRoot, @"Installer\Products\CD34"));
            Assert.False(exists(Registry.ClassesRoot, @"Installer\Features\AB12"));
            Assert.False(exists(Registry.ClassesRoot, @"Installer\UpgradeCodes\EF56"));
            Assert.False(exists(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AB12"));
            Assert.False(exists(Registry.Users, @"S-1-5-21-7\Software\ZenreVex"));
            Assert.False(exists(Registry.Users, @"S-1-5-21-7\Software\Microsoft\Installer\Products\AB12"));
            Assert.False(File.Exists(Path.Combine(SettingsTests.ToolkitFolder, "ApplicationLog_202650.txt")));
            Assert.True(File.Exists(Path.Combine(SettingsTests.ToolkitFolder, "favourites.xml")));
            Assert.Contains(reports, e => e.Message.StartsWith("User file is preserved: ") && e.Message.EndsWith("favourites.xml"));
        }

        [Fact]
        public void MissingComComponentIsReportedAsAFailure()
        {
            List<CleanUpHelperEventArgs> reports = new List<CleanUpHelperEventArgs>();
            EventHandler<CleanUpHelperEventArgs> report = (sender, e) => reports.Add(e);
            CleanUpHelper.CleanUpHelperEvent += report;
            // The temp folder holds no COM component, so the helper should raise a FAIL report and
            // set HasFails.
            CleanUpHelper.unregisterCOMAddin(true, Path.GetTempPath());
            CleanUpHelper.CleanUpHelperEvent -= report;
            Assert.True(CleanUpHelper.HasFails);
            Assert.Contains(reports, e => e.Severity == MessageType.FAIL && e.Message.StartsWith("Unable to locate the COM component"));
        }

        [Fact]
        public void UnhandledErrorsShowTheErrorDialog()
        {
            string shown = null;
            // The callback records the message label's text and clicks OK so that the error form
            // closes and the test can go on.
            Dialogs.AnswerWhenShown<ErrorHandlerForm>(dialog =>
            {
                shown = dialog.Controls["lblMessage"].Text;
                ((Button)dialog.Controls["btnOK"]).PerformClick();
            });
            UnhandledErrorHandler.SetupUnhandledErrorHandlers();
            // Raising the exception through Application lets the handlers installed on the line
            // before show the error form.
            Application.OnThreadException(new InvalidOperationException("unhandled failure"));
            Assert.Equal("unhandled failure", shown);
        }

        [Fact]
        public void SmallPartsWork()
        {
            Assert.Equal("TorreVex.dll.config", ClientInfo.ConfigName);
            Assert.Equal(typeof(ClientInfo).Assembly.GetName().Version, ClientInfo.Version);
            Assert.Equal(IntPtr.Zero, new WindowWrapper(IntPtr.Zero).Handle);
            // A null cookie dictionary must be rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new SplashScreenDefinition(new SplashScreenConfig(), null));
            SplashScreenDefinition splash = new SplashScreenDefinition(
                new SplashScreenConfig { Url = "http://127.0.0.1/splash", Width = 400, Height = 300, TimeOut = 5, CloseElementId = "close" },
                new Dictionary<string, string> { { "session", "1" } });
            Assert.Equal("http://127.0.0.1/splash", splash.Url);
            Assert.Equal("1", splash.Cookies["session"]);
        }
    }
}
