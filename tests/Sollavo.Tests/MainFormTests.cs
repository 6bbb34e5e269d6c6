using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataService;
using Sollavo.TalvelixAdminTool32;
using Sollavo.TalvelixComAddin;
using Sollavo.TalvelixComAddin.DataModel;
using Sollavo.TorreVex;
using Sollavo.TorreVex.Controls;
using Sollavo.TorreVex.DataModel;
using Xunit;

namespace Sollavo.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The comment and tab layout in this text are matched again after saving, and the ApiUrl
        /// here is the value the connection test expects to find still on disk.
        /// </summary>
        const string RtdConfig = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RtdLocalConfig xml:space=\"preserve\">\n" +
            "\t<!-- data service -->\n\t<ApiUrl>http://127.0.0.1:8090/TalvelixApi/</ApiUrl>\n\t<LogFileLevel>Info</LogFileLevel>\n" +
            "\t<LogEventLogLevel>Exception</LogEventLogLevel>\n\t<EnableNoProxy>true</EnableNoProxy>\n\t<IsIntegrationMode>false</IsIntegrationMode>\n</RtdLocalConfig>\n";
        /// <summary>
        /// Two feed items give the grid two starting rows, and the MailServer value here is what
        /// the preferences screen shows when no preferences file exists.
        /// </summary>
        const string AddinConfigXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AddinConfig>\n\t<FeedItems>\n" +
            "\t\t<FeedItem DisplayName=\"Prices\" Url=\"http://127.0.0.1/prices\" />\n\t\t<FeedItem DisplayName=\"Loans\" Url=\"http://127.0.0.1/loans\" />\n\t</FeedItems>\n" +
            "\t<HelpUrl>https://livechat.example/chat</HelpUrl>\n\t<SupportEmail>support@vendor.example</SupportEmail>\n\t<MailServer>127.0.0.1:2525</MailServer>\n" +
            "\t<LoaderLogDirectoryName>Add-in Express</LoaderLogDirectoryName>\n\t<LogDirectoryName>MITEZA Securities Finance Toolkit</LogDirectoryName>\n</AddinConfig>\n";

        /// <summary>
        /// Writes the settings files (a null one is left missing) and opens the window as Program does.
        /// </summary>
        static MainForm start(string rtdConfig = RtdConfig, string addinConfig = AddinConfigXml)
        {
            // A null text deletes the file so a test can start without it; File.Delete does
            // nothing when the file is already missing.
            foreach (var file in new[] { Tuple.Create(RtdLocalConfig.GetFileName(), rtdConfig), Tuple.Create(AddinConfig.GetFileName(), addinConfig) })
            {
                if (file.Item2 == null) File.Delete(file.Item1);
                else File.WriteAllText(file.Item1, file.Item2);
            }
            // A new process would load the settings singletons from these files.
            AddinConfig.init();
            RtdLocalConfig.init();
            MainForm form = new MainForm();
            form.Show();
            // Lets the messages queued by Show run before the test reads controls.
            Application.DoEvents();
            return form;
        }

        static T find<T>(Form form, string name) where T : Control
        {
            // Searches all nested containers and requires exactly one match, so a renamed or
            // duplicated control fails here rather than later.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks the button and closes the message box that follows, as the user would.
        /// </summary>
        static void clickAndCloseMessage(Form form, string button)
        {
            // The watcher is started before the click because PerformClick does not return while
            // the message box is modal; any open form other than the main window counts as the
            // box.
            Dialogs.AnswerWhenShown<Form>(box => box.Close(), box => box != form);
            find<Button>(form, button).PerformClick();
        }

        [Fact]
        public void StartOpensThePreferencesScreenAndSwitchesScreens()
        {
            // With no preferences file, the mail server text comes from the add-in settings.
            File.Delete(Path.Combine(SettingsTests.ToolkitFolder, "Preferences.xml"));
            using (MainForm form = start())
            {
                Assert.StartsWith("MITEZA Securities Finance Toolkit Admin Tool [Toolkit v", form.Text);
                Assert.True(find<Panel>(form, "pnlPreferences").Visible);
                Assert.True(find<RibbonButton>(form, "rbPreferences").IsPressed);
                Assert.Equal("127.0.0.1:2525", find<TextBox>(form, "txtMailServer").Text);

                foreach (var screen in new[] { Tuple.Create("rbRtdConfig", "tlpRTD"), Tuple.Create("rbAddin", "pnlAddinConfig"),
                                               Tuple.Create("rbEmail", "supportEmailCtrl"), Tuple.Create("rbLiveHelp", "pnlLiveHelp"), Tuple.Create("rbPreferences", "pnlPreferences") })
                {
                    find<RibbonButton>(form, screen.Item1).PerformClick();
                    Assert.True(find<Control>(form, screen.Item2).Visible, screen.Item2);
                    // After each switch, only one ribbon button in the menu panel may be pressed.
                    Assert.Single(form.Controls.Find("flpMenu", true)[0].Controls.OfType<RibbonButton>(), button => button.IsPressed);
                    Assert.True(find<RibbonButton>(form, screen.Item1).IsPressed);
                }
            }
        }

        [Fact]
        public void MissingSettingsFileDisablesItsSave()
        {
            int messages = 0;
            // Counts the message boxes shown during start; a missing RTD settings file must raise
            // exactly one.
            Dialogs.AnswerWhenShown<Form>(box => { messages++; box.Close(); });
            using (MainForm form = start(rtdConfig: null))
            {
                Assert.Equal(1, messages);
                // Save and the connection test are disabled for the missing file, while the add-in
                // settings, whose file exists, can still be saved.
                Assert.False(find<Button>(form, "btnSaveRtdLocalConfig").Enabled);
                Assert.False(find<Button>(form, "btnRunTest").Enabled);
                Assert.True(find<Button>(form, "btnSaveAddinConfig").Enabled);
            }
        }

        [Fact]
        public void PreferencesAreSaved()
        {
            using (MainForm form = start())
            {
                find<TextBox>(form, "txtClientCurrency").Text = "EUR";
                find<NumericUpDown>(form, "numQueryBatchSize").Value = 250;
                find<NumericUpDown>(form, "numQueryTimeout").Value = 30;
                find<TextBox>(form, "txtMailServer").Text = "smtp.fund.example:587";
                clickAndCloseMessage(form, "btnSavePreferences");

                string saved = File.ReadAllText(Preferences.getInstance().FullFileName);
                Assert.Contains("<ClientCurrencyISO>EUR</ClientCurrencyISO>", saved);
                Assert.Contains("<QueryBatchSize>250</QueryBatchSize>", saved);
                Assert.Contains("<QueryTimeout>30</QueryTimeout>", saved);
                Assert.Contains("<MailServer>smtp.fund.example:587</MailServer>", saved);
            }
            // A second window reads the saved preferences back, so the values must survive the
            // round trip.
            using (MainForm form = start())
            {
                Assert.Equal("EUR", find<TextBox>(form, "txtClientCurrency").Text);
                Assert.Equal(250, find<NumericUpDown>(form, "numQueryBatchSize").Value);
            }
        }

        [Fact]
        public void RtdConfigIsSavedKeepingItsLayout()
        {
            // Emptying LogEventLogLevel checks that an empty element is written back empty rather
            // than replaced by a default.
            using (MainForm form = start(RtdConfig.Replace("<LogEventLogLevel>Exception", "<LogEventLogLevel>")))
            {
                find<RibbonButton>(form, "rbRtdConfig").PerformClick();
                find<TextBox>(form, "txtApiUrl").Text = "http://127.0.0.1:9000/TalvelixApi/";
                find<CheckBox>(form, "chkEnableHttpCompression").Checked = true;
                find<ComboBox>(form, "cboLogFileLevel").SelectedItem = NSpring.Logging.Level.Debug;
                find<CheckBox>(form, "chkOverrideLanSettings").Checked = true;
                // Choosing the manual proxy enables the address box, and the saved file is
                // expected to show EnableNoProxy switched off.
                find<RadioButton>(form, "radManualProxy").Checked = true;
                Assert.True(find<TextBox>(form, "txtProxyServerAddress").Enabled);
                find<TextBox>(form, "txtProxyServerAddress").Text = "127.0.0.1:3128";
                clickAndCloseMessage(form, "btnSaveRtdLocalConfig");
            }
            string saved = File.ReadAllText(RtdLocalConfig.GetFileName());
            // The comment and tabs before ApiUrl, and the element order, must be kept on save.
            Assert.Contains("\t<!-- data service -->\n\t<ApiUrl>http://127.0.0.1:9000/TalvelixApi/</ApiUrl>\n\t<LogFileLevel>Debug</LogFileLevel>", saved);
            Assert.Contains("<EnableHttpCompression>true</EnableHttpCompression>", saved);
            Assert.Contains("<EnableManualProxy>true</EnableManualProxy>", saved);
            Assert.Contains("<EnableNoProxy>false</EnableNoProxy>", saved);
            Assert.Contains("<HttpProxyAddress>127.0.0.1:3128</HttpProxyAddress>", saved);
            Assert.Contains("<LogEventLogLevel></LogEventLogLevel>", saved);
            // Restarting from the saved text checks that the level combo restores the same Level
            // instance, not an equal copy.
            using (MainForm form = start(File.ReadAllText(RtdLocalConfig.GetFileName())))
            {
                Assert.Equal("http://127.0.0.1:9000/TalvelixApi/", find<TextBox>(form, "txtApiUrl").Text);
                Assert.Same(NSpring.Logging.Level.Debug, find<ComboBox>(form, "cboLogFileLevel").SelectedItem);
            }
        }

        [Fact]
        public void ConnectionTestWritesItsLogOnTheUnsavedSettings()
        {
            using (DataServiceStandIn service = new DataServiceStandIn(TestHttpServer.DeadPort()))
            using (MainForm form = start())
            {
                find<RibbonButton>(form, "rbRtdConfig").PerformClick();
                Assert.False(find<Button>(form, "btnClear").Enabled);
                find<TextBox>(form, "txtApiUrl").Text = service.Url;
                foreach (string button in new[] { "btnRunTest", "btnRunQuickTest" })
                {
                    find<Button>(form, button).PerformClick();
                    TextBox log = find<TextBox>(form, "txtMessage");
                    // Waits up to 200 rounds of 25 ms, about five seconds, for the background test
                    // to write its result, pumping messages so its updates reach the text box.
                    for (int i = 0; i < 200 && !log.Text.Contains("Connection test"); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(25);
                    }
                    Application.DoEvents();
                    Assert.StartsWith("Testing the connection to " + service.Url, log.Text);
                    Assert.Contains("Connection test passed: 200 OK", log.Text);
                    Assert.True(find<Button>(form, "btnClear").Enabled && find<Button>(form, "btnCopy").Enabled && find<Button>(form, "btnSaveMessage").Enabled);
                    find<Button>(form, "btnCopy").PerformClick();
                    Assert.Equal(log.Text, Clipboard.GetText());
                    find<Button>(form, "btnClear").PerformClick();
                    Assert.Equal("", log.Text);
                    Assert.False(find<Button>(form, "btnCopy").Enabled);
                }
                // The ApiUrl on disk is still the original one, so the test ran on the edited,
                // unsaved value.
                Assert.Equal("http://127.0.0.1:8090/TalvelixApi/", RtdLocalConfig.init() ? RtdLocalConfig.Instance.ApiUrl : null);
            }
        }

        [Fact]
        public void AddinConfigFeedRowsAreEditedAndSaved()
        {
            // Stores a HelpUrl override in the preferences, which the add-in screen shows in place
            // of the file's own value.
            Preferences.initConfig(null);
            Preferences.getInstance().HelpUrl = "https://help.example/override";
            Preferences.getInstance().saveConfig();
            using (MainForm form = start())
            {
                find<RibbonButton>(form, "rbAddin").PerformClick();
                Assert.Equal("https://help.example/override", find<TextBox>(form, "txtHelpUrl").Text);
                DataGridView grid = find<DataGridView>(form, "dgvFeedItems");
                Assert.Equal(2, grid.Rows.Count);
                find<Button>(form, "btnAddFeed").PerformClick();
                Assert.Equal(3, grid.Rows.Count);
                foreach (var cell in new[] { Tuple.Create("colDisplayName", "News"), Tuple.Create("colUrl", "http://127.0.0.1/news") })
                {
                    // Each cell is changed through the grid's editing control, as typing would, so
                    // the change goes through the normal commit path.
                    grid.CurrentCell = grid.Rows[2].Cells[cell.Item1];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = cell.Item2;
                    grid.EndEdit();
                }
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                Assert.True(find<Button>(form, "btnDeleteFeed").Enabled);
                // Deleting row 0 removes the first feed item, so the saved list keeps the second
                // item and the new one.
                find<Button>(form, "btnDeleteFeed").PerformClick();
                find<TextBox>(form, "txtHelpUrl").Text = "https://help.example/new";
                clickAndCloseMessage(form, "btnSaveAddinConfig");
                // Saving the add-in settings clears the preferences override, so the new HelpUrl
                // is the one that takes effect.
                Assert.Null(Preferences.getInstance().HelpUrl);
            }
            Assert.True(AddinConfig.init());
            Assert.Equal(new[] { "Loans", "News" }, AddinConfig.Instance.FeedItems.Select(item => item.DisplayName));
            Assert.Equal("https://help.example/new", AddinConfig.Instance.HelpUrl);
            // Fields not shown on this screen, such as MailServer, must survive the save.
            Assert.Contains("<MailServer>127.0.0.1:2525</MailServer>", File.ReadAllText(AddinConfig.GetFileName()));
        }

        [Fact]
        public void SupportEmailIsSentFromTheWindow()
        {
            using (TestSmtpServer smtp = new TestSmtpServer())
            using (MainForm form = start())
            {
                find<RibbonButton>(form, "rbEmail").PerformClick();
                find<TextBox>(form, "txtEmailFrom").Text = "ann@fund.example";
                find<TextBox>(form, "txtEmailMailServer").Text = smtp.Address;
                find<TextBox>(form, "txtEmailMessage").Text = "Prices are late";
                clickAndCloseMessage(form, "btnEmailSend");
                string mail = smtp.Messages.Single();
                Assert.Contains("RCPT TO:<support@vendor.example>", mail);
                Assert.Contains("MITEZA Securities Finance Toolkit Version: ", mail);
            }
        }

        [Fact]
        public void ClosingTheWindowFinalisesLogging()
        {
            string folder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            // Counts the log files that hold a stop entry; the folder may not exist before
            // anything is logged, hence the Exists check.
            Func<int> stops = () => Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Count(file => File.ReadAllText(file).Contains("Server Stopped")) : 0;
            LoggingHelper.LogMessage("logging runs, as after any error");
            int before = stops();
            MainForm form = start();
            form.Close();
            // Closing the window, without disposing it, must finalise logging exactly once.
            Assert.Equal(before + 1, stops());
        }

        [Fact]
        public void IntegrationModeHidesCompressionProxyAndLiveHelp()
        {
            // Integration mode hides compression, the proxy group and live help but keeps the API
            // URL; a normal start shows them again.
            using (MainForm form = start(RtdConfig.Replace("<IsIntegrationMode>false", "<IsIntegrationMode>true")))
            {
                find<RibbonButton>(form, "rbRtdConfig").PerformClick();
                Assert.False(find<CheckBox>(form, "chkEnableHttpCompression").Visible);
                Assert.False(find<GroupBox>(form, "gbProxy").Visible);
                Assert.False(find<RibbonButton>(form, "rbLiveHelp").Visible);
                Assert.True(find<TextBox>(form, "txtApiUrl").Visible);
            }
            using (MainForm form = start())
            {
                find<RibbonButton>(form, "rbRtdConfig").PerformClick();
                Assert.True(find<GroupBox>(form, "gbProxy").Visible);
                Assert.True(find<RibbonButton>(form, "rbLiveHelp").Visible);
            }
        }
    }
}
