/*
 * Runs the admin tool's main window, which edits three configuration sources and hosts support
 * tools. The sources are the Preferences singleton, RtdLocalConfig and AddinConfig. The
 * constructor loads each source into its controls, and each Save button copies the controls back
 * into that source before writing it. Preferences values override the config files when set: an
 * empty string or -1 falls back to RtdLocalConfig or AddinConfig. The connection test runs on a
 * fresh BackgroundWorker for each click, and the helper's events are marshalled back to the UI
 * thread to append lines to the message box. The left menu buttons call setContentState, which
 * shows exactly one function panel and marks its button pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Welmedex.ObreNexToolkitDiagnosticTools;
using Sollavo.TorreVex;
using Sollavo.TorreVex.Controls;
using Sollavo.TorreVex.DataModel;
using Sollavo.TorreVex.ErrorHandler;
using Sollavo.TalvelixComAddin;
using Sollavo.TalvelixComAddin.DataModel;

namespace Sollavo.TalvelixAdminTool32
{
    public partial class MainForm : Form
    {
        #region Constants

        /// <summary>
        /// Header and description pairs that setContentState passes to setInfoDetails for the
        /// banner above the visible panel.
        /// </summary>
        const string PREFERENCES_HEADER = "Preferences";
        const string PREFERENCES_DESCRIPTION = "Use this form to make changes to the Preferences.xml file";
        const string RTD_CONFIG_HEADER = "RTD Local Configuration";
        const string RTD_CONFIG_DESCRIPTION = "Use this form to make changes to the rtdlocal_config.xml file";
        const string ADDIN_CONFIG_HEADER = "Add-In Configuration";
        const string ADDIN_CONFIG_DESCRIPTION = "Use this form to make changes to the addin_config.xml file";
        const string EMAIL_HEADER = "Support Email";
        const string EMAIL_DESCRIPTION = "Use this form to submit a support enquiry to Northbeam Analytics.";
        const string LIVE_HELP_HEADER = "Live Help";
        const string LIVE_HELP_DESCRIPTION = "Chat online to Northbeam Analytics using Live Chat";
        const string FORM_CAPTION = "MITEZA Securities Finance Toolkit Admin Tool";
        /// <summary>
        /// Opened in the default browser when the footer link is clicked.
        /// </summary>
        const string TOOLKIT_INSTALL_URL = @"http://www.toolkit-vendor.example/toolkitinstall";

        /// <summary>
        /// Tooltip texts assigned by setToolTips; several are shared by a label and its input so
        /// hovering either shows the same hint.
        /// </summary>
        const string TIP_RTD_CONFIG_BUTTON = "Make and test changes to the rtdlocal_config.xml file";
        const string TIP_ADDIN_CONFIG_BUTTON = "Make changes to the addin_config.xml file";
        const string TIP_EMAIL_BUTTON = "Submit a support enquiry to Northbeam Analytics.";
        const string TIP_LIVE_HELP_BUTTON = "Chat online to Northbeam Analytics using Live Chat";

        const string TIP_API_URL_TEXT = "URL for the Northbeam Analytics Api";
        const string TIP_LAN_OVERRIDE = "Enable/Disable the ability to override any default IE settings to communicate with the Northbeam Analytics Api";
        const string TIP_NO_PROXY_CHK = "Force the toolkit to ignore any proxy and default IE settings to try and communicate directly with the Northbeam Analytics Api";
        const string TIP_MANUAL_PROXY = "Clients can specify a proxy address to be used when communicating with Northbeam Analytics Api. (Address:Port) ";
        const string TIP_MANUAL_PAC = "Clients can manually specify uri of PAC file to be used when communicating with Northbeam Analytics Api";
        const string TIP_HTTP_COMPRESSION_CHK = "Enable/Disable HTTP compression when communicating with the Northbeam Analytics Api";
        const string TIP_EVENT_LOG_ENABLE_CHK = "Enable/Disable logging to windows event log";
        const string TIP_EVENT_LOG_LEVEL_CBO = "The level of logging to event log";
        const string TIP_LOG_FILE_ENABLE_CHK = "Enable/Disable logging to log file";
        const string TIP_LOG_FILE_LEVEL_CBO = "The level of logging to file";
        const string TIP_SAVE_RTD_BUTTON = "Save changes to the rtdlocal_config.xml file";

        const string TIP_TEST_MESSAGE_TEXT = "Output log from the proxy tests";
        const string TIP_TEST_MESSAGE_CLEAR_BUTTON = "Clear the proxy test log output";
        const string TIP_TEST_MESSAGE_COPY_BUTTON = "Copy the proxy test log output to the clipboard";
        const string TIP_TEST_MESSAGE_SAVE_BUTTON = "Save the proxy test log output to file";
        const string TIP_CONNECTION_TEST_BUTTON = "Test the connection using the settings from the RTD config above";
        const string TIP_CONNECTION_QUICK_TEST_BUTTON = "Perform a quick test of the connection using the settings from the RTD config above";

        const string TIP_FEED_ITEMS_DVG = "List of feed items in Addin config";
        const string TIP_ADD_FEED_ITEMS_BUTTON = "Add new feed item to Addin config";
        const string TIP_DELETE_FEED_ITEMS_BUTTON = "Delete selected feed item from Addin config";
        const string TIP_HELP_URL_TEXT = "URL for the livechat help functionality";
        const string TIP_SUPPORT_EMAIL_TEXT = "Email address for the 'From' field in the support email form";
        const string TIP_MAIL_SERVER_TEXT = "The client mail server used for sending mail";
        const string TIP_LOADER_LOG_DIR_NAME_TEXT = "Name of the directory the loader log file is generated";
        const string TIP_LOG_DIR_NAME_TEXT = "Name of the directory the log file is generated";
        const string TIP_SAVE_ADDIN_BUTTON = "Save changes to the addin_config.xml file";
        const string TIP_ONLINE_LINK = "MITEZA Securities Finance Toolkit online";

        const string TIP_CLIENT_CURRENCY = "The client currency for monetary values";

        #endregion
        #region Fields
        /// <summary>
        /// Replaced by generateBackgroundWorker on every test click, so each run gets its own
        /// worker and its own event subscriptions.
        /// </summary>
        private BackgroundWorker m_backgroundWorker;
        /// <summary>
        /// Written on the UI thread just before RunWorkerAsync and read in DoWork, which decides
        /// whether the full or the quick test runs.
        /// </summary>
        private TestType m_testType;
        #endregion

        #region Constructor

        public MainForm()
        {
            // Preferences is initialised before any control exists, seeded with the mail server
            // from AddinConfig.Instance, so that every later loader can read
            // Preferences.getInstance().
            initPreferences();
            InitializeComponent();

            // Version
            this.Text = String.Format("{0} [Toolkit v{1}]",FORM_CAPTION, ClientInfo.Version.ToString(3));

            // Size
            this.ClientSize = new Size(800, 780);

            // Tooltips
            setToolTips();
            // Content
            setContentState(AdminFunction.Preferences);
            // Runs before loadRtdLocalConfig, which may then disable the full test button again if
            // the RTD config fails to initialise. checkIntegratedMode comes last because it reads
            // RtdLocalConfig.Instance after loading.
            setConnectionTestState(false);
            loadRtdLocalConfig();
            loadPreferences();
            loadAddInConfig();
            setupEmailControl();
            initialiseHelp();
            checkIntegratedMode();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Button and cursor are changed first and restored in finally, so they recover whatever
        /// happens during the save.
        /// </summary>
        private void btnSaveRtdLocalConfig_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                btnSaveRtdLocalConfig.Enabled = false;
                populateRtdLocalConfigInstanceFromForm();
                RtdLocalConfig.saveXmlToFilePreserveFormatting();
                MessageBox.Show("RTD Config saved successfully", "Saved successfully!", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access-denied errors are only logged, then shown with the config file's path.
                // All other exceptions go through the error handler's own display.
                ErrorHandler.HandleException(ex, false);
                MessageBox.Show(this,
                                string.Format("You do not have Admin rights. Access to the path '{0}' is denied.",
                                              RtdLocalConfig.GetFileName()), "Unauthorised Access!",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleException(ex, true);
            }
            finally
            {
                btnSaveRtdLocalConfig.Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        private void btnSaveAddinConfig_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                btnSaveAddinConfig.Enabled = false;
                populateAddinConfigInstanceFromForm();
                // The Preferences HelpUrl and SupportEmail are cleared and saved after the add-in
                // file is written. This makes the fallbacks in loadAddInConfig, initialiseHelp and
                // updateEmailControlFromAddinConfig pick the newly saved add-in values.
                AddinConfig.saveXmlToFilePreserveFormatting();
                Preferences.getInstance().HelpUrl = null;
                Preferences.getInstance().SupportEmail = null;
                Preferences.getInstance().saveConfig();
                // Pushes the saved log directories and support address into the email control so
                // it does not keep the old values.
                updateEmailControlFromAddinConfig();
                MessageBox.Show("AddIn Config saved successfully", "Saved successfully!", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }
            catch (UnauthorizedAccessException ex)
            {
                ErrorHandler.HandleException(ex, false);
                MessageBox.Show(this,
                                string.Format("You do not have Admin rights. Access to the path '{0}' is denied.",
                                              AddinConfig.GetFileName()), "Unauthorised Access!",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleException(ex, true);
            }
            finally
            {
                btnSaveAddinConfig.Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies the four preference inputs into the Preferences singleton and writes it. It
        /// follows the same cursor, button and error pattern as the other two save handlers.
        /// </summary>
        private void btnSavePreferences_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                btnSavePreferences.Enabled = false;
                populatePreferencesFromForm();
                Preferences.getInstance().saveConfig();
                MessageBox.Show("Preferences saved successfully.", "Saved successfully!", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }
            catch (UnauthorizedAccessException ex)
            {
                ErrorHandler.HandleException(ex, false);
                MessageBox.Show(this,
                                string.Format("You do not have Admin rights. Access to the path '{0}' is denied.",
                                              Preferences.getInstance().FullFileName), "Unauthorised Access!",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleException(ex, true);
            }
            finally
            {
                btnSavePreferences.Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        private void btnRunTest_Click(object sender, EventArgs e)
        {
            // Order matters: the UI is switched to the running state and a new worker is built
            // before the test type is set and the worker started.
            setConnectionTestState(true);
            generateBackgroundWorker();
            m_testType = TestType.Full;
            testConnection();
        }

        private void btnRunQuickTest_Click(object sender, EventArgs e)
        {
            setConnectionTestState(true);
            generateBackgroundWorker();
            m_testType = TestType.Quick;
            testConnection();
        }

        /// <summary>
        /// Runs on the worker thread. The populate methods it calls re-invoke themselves on the UI
        /// thread, so the form values are copied before the helper starts.
        /// </summary>
        private void handleTestConnectionAsyncBegin(object sender, DoWorkEventArgs e)
        {
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            populateRtdLocalConfigInstanceFromForm();
            populatePreferencesFromForm();
            // A new helper is created for each run. Its start, fail and end events all funnel into
            // LogConnectionTestMessage, which handles the thread switch.
            ConnectionTestHelper helper = new ConnectionTestHelper();
            helper.ConnectionTestEnd += connectionTestHelper_ConnectionTestEnd;
            helper.ConnectionTestFail += connectionTestHelper_ConnectionTestFail;
            helper.ConnectionTestStart += connectionTestHelper_ConnectionTestStart;
            switch (m_testType)
            {
                case TestType.Full:
                    // Full runs RunTest(false); Quick runs RunSimpleTest.
                    helper.RunTest(false);
                    break;
                case TestType.Quick:
                    helper.RunSimpleTest();
                    break;
            }
        }


        private void connectionTestHelper_ConnectionTestStart(object sender, ConnectionTestStartEventArgs e)
        {
            LogConnectionTestMessage(e.Message, MessageType.INFO);
        }

        private void connectionTestHelper_ConnectionTestFail(object sender, ConnectionTestFailEventArgs e)
        {
            LogConnectionTestMessage(e.Message, MessageType.ERROR);
        }

        private void connectionTestHelper_ConnectionTestEnd(object sender, ConnectionTestEndEventArgs e)
        {
            LogConnectionTestMessage(e.Message, MessageType.INFO);
        }

        private delegate void HandleApiCallBack(RunWorkerCompletedEventArgs e);

        /// <summary>
        /// An exception thrown in DoWork arrives here as e.Error. If this is raised off the UI
        /// thread, the work is re-dispatched through Invoke before any control is touched.
        /// </summary>
        private void handleTestConnectionAsyncCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                HandleApiCallBack callback = handleApiCompleted;
                Invoke(callback, new object[] { e });
                return;
            }

            handleApiCompleted(e);
        }

        private void supportEmailCtrl_OnEmailAddressChanged(string emailAddress)
        {
        }

        private void supportEmailCtrl_OnMailSent(object sender, EventArgs e)
        {
            MessageBox.Show("Message sent succesfully");
        }

        private void supportEmailCtrl_OnMailServerTextChanged(string mailServer)
        {
        }

        private void supportEmailCtrl_OnLogError(Exception ex)
        {
            ErrorHandler.HandleException(ex, false);
        }

        private void supportEmailCtrl_OnRaiseError(Exception ex, bool forceStandardMsgBox)
        {
            ErrorHandler.HandleException(ex, true);
        }

        private void rbRtdConfig_Click(object sender, EventArgs e)
        {
            setContentState(AdminFunction.RTD);
        }

        private void rbAddin_Click(object sender, EventArgs e)
        {
            setContentState(AdminFunction.Addin);
        }

        private void rbEmail_Click(object sender, EventArgs e)
        {
            setContentState(AdminFunction.Email);
        }

        private void rbLiveHelp_Click(object sender, EventArgs e)
        {
            setContentState(AdminFunction.LiveHelp);
        }

        /// <summary>
        /// Any navigation whose URL contains "cmd=windowUnloaded" is cancelled and replaced with
        /// the help URL. A non-empty Preferences HelpUrl wins; otherwise AddinConfig supplies it.
        /// Nothing is done in integration mode.
        /// </summary>
        private void webHelp_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                if (!RtdLocalConfig.Instance.IsIntegrationMode)
                {
                    //prevent weird 'Window Unloaded' page appearing
                    if (e.Url.ToString().Contains("cmd=windowUnloaded"))
                    {
                        e.Cancel = true;
                        webHelp.Navigate(Preferences.getInstance() != null
                                             ? !string.IsNullOrEmpty(Preferences.getInstance().HelpUrl)
                                                   ? Preferences.getInstance().GetHelpUrl()
                                                   : AddinConfig.Instance.GetHelpUrl()
                                             : AddinConfig.Instance.GetHelpUrl());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleException(ex, true);
            }
        }

        private void webHelp_NewWindow(object sender, CancelEventArgs e)
        {
            // Cancelling every new-window request keeps all help content inside the embedded
            // browser.
            e.Cancel = true;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtMessage.Text);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // File.CreateText overwrites an existing file of the same name. A cancelled dialog or
            // an empty file name writes nothing.
            if (sfdSave.ShowDialog() == DialogResult.OK && sfdSave.FileName != "")
            {
                using (System.IO.StreamWriter stream = System.IO.File.CreateText(sfdSave.FileName))
                {
                    stream.Write(txtMessage.Text);
                }
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            txtMessage.Clear();
            // With the text cleared, setConnectionTestState(false) disables Save, Clear and Copy
            // again, because they need non-empty output.
            setConnectionTestState(false);
        }

        private void llWebHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(TOOLKIT_INSTALL_URL);
        }

        private void btnAddFeed_Click(object sender, EventArgs e)
        {
            // Binding is suspended around AddNew. DataSource must be the BindingList<FeedItem> set
            // in loadAddInConfig, and AddNew appends a new FeedItem to that same list.
            BindingContext[dgvFeedItems.DataSource, dgvFeedItems.DataMember].SuspendBinding();
            (dgvFeedItems.DataSource as BindingList<FeedItem>).AddNew();
            BindingContext[dgvFeedItems.DataSource, dgvFeedItems.DataMember].ResumeBinding();
        }

        private void btnDeleteFeed_Click(object sender, EventArgs e)
        {
            BindingContext[dgvFeedItems.DataSource, dgvFeedItems.DataMember].SuspendBinding();
            foreach (DataGridViewRow row in dgvFeedItems.SelectedRows)
            {
                // The row's FeedItem is removed from the bound BindingList, the list that gets
                // saved, and the grid drops its row (Mono's grid does not remove it from the list).
                (dgvFeedItems.DataSource as BindingList<FeedItem>).Remove((FeedItem)row.DataBoundItem);
            }
            BindingContext[dgvFeedItems.DataSource, dgvFeedItems.DataMember].ResumeBinding();
        }

        /// <summary>
        /// Delete is enabled only while at least one full row is selected. The grid uses
        /// FullRowSelect, so clicking any cell selects its row.
        /// </summary>
        private void dgvFeedItems_SelectionChanged(object sender, EventArgs e)
        {
            btnDeleteFeed.Enabled = dgvFeedItems.SelectedRows.Count > 0;
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Logging is finalised once, when the window closes.
            LoggingHelper.FinaliseLogging();
        }

        private void chkOverrideLanSettings_CheckedChanged(object sender, EventArgs e)
        {
            setProxyOptionState();
        }

        private void proxyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Switching radios raises CheckedChanged twice, once for the button losing its check
            // and once for the one gaining it. Only the newly checked button recomputes the state.
            if (((RadioButton)sender).Checked)
            {
                setProxyOptionState();
            }
        }

        #endregion
        /// <summary>
        /// All three radios follow the override box. Each text box also needs its own radio
        /// checked: with override on and manual proxy chosen, the proxy address is enabled and the
        /// PAC uri is disabled.
        /// </summary>
        private void setProxyOptionState()
        {
            radNoProxy.Enabled = chkOverrideLanSettings.Checked;
            radManualProxy.Enabled = chkOverrideLanSettings.Checked;
            radManualPac.Enabled = chkOverrideLanSettings.Checked;
            txtProxyServerAddress.Enabled = radManualProxy.Checked && chkOverrideLanSettings.Checked;
            txtPacUri.Enabled = radManualPac.Checked && chkOverrideLanSettings.Checked;
        }

        private void setToolTips()
        {
            // Sub sections
            toolTip.SetToolTip(rbRtdConfig, TIP_RTD_CONFIG_BUTTON);
            toolTip.SetToolTip(rbAddin, TIP_ADDIN_CONFIG_BUTTON);
            toolTip.SetToolTip(rbEmail, TIP_EMAIL_BUTTON);
            toolTip.SetToolTip(rbLiveHelp, TIP_LIVE_HELP_BUTTON);

            // RTD Local Config
            toolTip.SetToolTip(lblApiUrl, TIP_API_URL_TEXT);
            toolTip.SetToolTip(txtApiUrl, TIP_API_URL_TEXT);
            toolTip.SetToolTip(chkOverrideLanSettings, TIP_LAN_OVERRIDE);
            toolTip.SetToolTip(radNoProxy, TIP_NO_PROXY_CHK);
            toolTip.SetToolTip(radManualProxy, TIP_MANUAL_PROXY);
            toolTip.SetToolTip(txtProxyServerAddress, TIP_MANUAL_PROXY);
            toolTip.SetToolTip(radManualPac, TIP_MANUAL_PAC);
            toolTip.SetToolTip(txtPacUri, TIP_MANUAL_PAC);
            toolTip.SetToolTip(lblEnableHttpCompression, TIP_HTTP_COMPRESSION_CHK);
            toolTip.SetToolTip(chkEnableHttpCompression, TIP_HTTP_COMPRESSION_CHK);
            toolTip.SetToolTip(lblEventLogEnabled, TIP_EVENT_LOG_ENABLE_CHK);
            toolTip.SetToolTip(chkEventLogEnabled, TIP_EVENT_LOG_ENABLE_CHK);
            toolTip.SetToolTip(lblLogEventLogLevel, TIP_EVENT_LOG_LEVEL_CBO);
            toolTip.SetToolTip(cboLogEventLogLevel, TIP_EVENT_LOG_LEVEL_CBO);
            toolTip.SetToolTip(lblLogFileEnabled, TIP_LOG_FILE_ENABLE_CHK);
            toolTip.SetToolTip(chkLogFileEnabled, TIP_LOG_FILE_ENABLE_CHK);
            toolTip.SetToolTip(lblLogFileLevel, TIP_LOG_FILE_LEVEL_CBO);
            toolTip.SetToolTip(cboLogFileLevel, TIP_LOG_FILE_LEVEL_CBO);
            toolTip.SetToolTip(btnSaveRtdLocalConfig, TIP_SAVE_RTD_BUTTON);
            //testing
            toolTip.SetToolTip(txtMessage, TIP_TEST_MESSAGE_TEXT);
            toolTip.SetToolTip(btnClear, TIP_TEST_MESSAGE_CLEAR_BUTTON);
            toolTip.SetToolTip(btnCopy, TIP_TEST_MESSAGE_COPY_BUTTON);
            toolTip.SetToolTip(btnSaveMessage, TIP_TEST_MESSAGE_SAVE_BUTTON);
            toolTip.SetToolTip(btnRunTest, TIP_CONNECTION_TEST_BUTTON);
            toolTip.SetToolTip(btnRunQuickTest, TIP_CONNECTION_QUICK_TEST_BUTTON);
            // Preferences
            toolTip.SetToolTip(txtClientCurrency, TIP_CLIENT_CURRENCY);
            // AddIn Config
            toolTip.SetToolTip(lblFeedItems, TIP_FEED_ITEMS_DVG);
            toolTip.SetToolTip(dgvFeedItems, TIP_FEED_ITEMS_DVG);
            toolTip.SetToolTip(btnAddFeed, TIP_ADD_FEED_ITEMS_BUTTON);
            toolTip.SetToolTip(btnDeleteFeed, TIP_DELETE_FEED_ITEMS_BUTTON);
            toolTip.SetToolTip(lblHelpUrl, TIP_HELP_URL_TEXT);
            toolTip.SetToolTip(txtHelpUrl, TIP_HELP_URL_TEXT);
            toolTip.SetToolTip(lblSupportEmail, TIP_SUPPORT_EMAIL_TEXT);
            toolTip.SetToolTip(txtSupportEmail, TIP_SUPPORT_EMAIL_TEXT);
            toolTip.SetToolTip(lblMailServer, TIP_MAIL_SERVER_TEXT);
            toolTip.SetToolTip(txtMailServer, TIP_MAIL_SERVER_TEXT);
            toolTip.SetToolTip(lblLoaderLogDirectoryName, TIP_LOADER_LOG_DIR_NAME_TEXT);
            toolTip.SetToolTip(txtLoaderLogDirectoryName, TIP_LOADER_LOG_DIR_NAME_TEXT);
            toolTip.SetToolTip(lblLogDirectoryName, TIP_LOG_DIR_NAME_TEXT);
            toolTip.SetToolTip(txtLogDirectoryName, TIP_LOG_DIR_NAME_TEXT);
            toolTip.SetToolTip(btnSaveAddinConfig, TIP_SAVE_ADDIN_BUTTON);
            // Help
            toolTip.SetToolTip(llWebHelp, TIP_ONLINE_LINK);
        }

        private void loadRtdLocalConfig()
        {
            // The init result drives setRtdConfigState. On failure the RTD page and its save and
            // full-test buttons stay disabled, and the controls keep designer defaults.
            bool valid = RtdLocalConfig.init();
            setRtdConfigState(valid);
            if (valid)
            {
                // 1. Load Settings 
                //API
                txtApiUrl.Text = RtdLocalConfig.Instance.ApiUrl;
                chkEnableHttpCompression.Checked = RtdLocalConfig.Instance.EnableHttpCompression;
                // 2. Log settings 
                chkEventLogEnabled.Checked = RtdLocalConfig.Instance.EventLogEnabled;
                populateLogLevel(cboLogEventLogLevel, RtdLocalConfig.Instance.LogEventLogLevel);
                chkLogFileEnabled.Checked = RtdLocalConfig.Instance.LogFileEnabled;
                populateLogLevel(cboLogFileLevel, RtdLocalConfig.Instance.LogFileLevel);
                // 3. Proxy Options
                radManualPac.Checked = RtdLocalConfig.Instance.EnableManualPac;
                radManualProxy.Checked = RtdLocalConfig.Instance.EnableManualProxy;
                radNoProxy.Checked = RtdLocalConfig.Instance.EnableNoProxy;
                txtProxyServerAddress.Text = RtdLocalConfig.Instance.HttpProxyAddress;
                txtPacUri.Text = RtdLocalConfig.Instance.PacUri;
                // Set last so its CheckedChanged, when raised, applies setProxyOptionState with
                // the radios already in place. setContentState(RTD) reapplies it in case the value
                // did not change and no event fired.
                chkOverrideLanSettings.Checked = RtdLocalConfig.Instance.EnableLanOverride;
            }
            else
            {
                MessageBox.Show("Failed to initialise RTD Config");
            }
        }

        private void loadPreferences()
        {
            // Each field prefers the Preferences value and falls back to a config file. An empty
            // string means unset for text, and -1 means unset for numbers; for example, a
            // QueryBatchSize of -1 with RtdLocalConfig holding 500 shows 500.
            if (Preferences.getInstance() != null || RtdLocalConfig.Instance != null)
            {
                txtClientCurrency.Text = Preferences.getInstance() != null
                                             ? String.IsNullOrEmpty(Preferences.getInstance().ClientCurrencyISO)
                                                   ? RtdLocalConfig.Instance.ClientCurrencyISO
                                                   : Preferences.getInstance().ClientCurrencyISO
                                             : RtdLocalConfig.Instance.ClientCurrencyISO;
                // NumericUpDown throws ArgumentOutOfRangeException for values outside its range,
                // which is 0 to 1000000 here.
                numQueryBatchSize.Value = Preferences.getInstance() != null
                                              ? Preferences.getInstance().QueryBatchSize == -1
                                                    ? RtdLocalConfig.Instance.QueryBatchSize
                                                    : Preferences.getInstance().QueryBatchSize
                                              : RtdLocalConfig.Instance.QueryBatchSize;
                numQueryTimeout.Value = Preferences.getInstance() != null
                                            ? Preferences.getInstance().QueryTimeout == -1
                                                  ? RtdLocalConfig.Instance.QueryTimeout
                                                  : Preferences.getInstance().QueryTimeout
                                            : RtdLocalConfig.Instance.QueryTimeout;
                txtMailServer.Text = Preferences.getInstance() != null
                                         ? String.IsNullOrEmpty(Preferences.getInstance().MailServer)
                                               ? AddinConfig.Instance.MailServer
                                               : Preferences.getInstance().MailServer
                                         : AddinConfig.Instance.MailServer;
            }
            else
            {
                MessageBox.Show("Failed to load Preferneces");
            }
        }
        private void checkIntegratedMode()
        {
            // Integration mode hides the compression option, the proxy group and the Live Help
            // menu button. The settings in those controls are still loaded and saved.
            bool show = !RtdLocalConfig.Instance.IsIntegrationMode;
            lblEnableHttpCompression.Visible = show;
            chkEnableHttpCompression.Visible = show;
            gbProxy.Visible = show;
            rbLiveHelp.Visible = show;
        }

        private void loadAddInConfig()
        {
            // As with the RTD config, a failed init disables the whole add-in panel and its save
            // button.
            bool valid = AddinConfig.init();
            setAddinConfigState(valid);
            if (valid)
            {
                // 1. Load Settings 
                //Feed Items
                dgvFeedItems.Rows.Clear();
                dgvFeedItems.AutoGenerateColumns = false;
                // AutoGenerateColumns is off, so only the designer's DisplayName and Url columns
                // appear, bound by DataPropertyName. The grid shares the list instance held by
                // AddinConfig.
                dgvFeedItems.DataSource = AddinConfig.Instance.FeedItems;
                //Help Url
                txtHelpUrl.Text = Preferences.getInstance() != null
                                      ? !String.IsNullOrEmpty(Preferences.getInstance().HelpUrl)
                                            ? Preferences.getInstance().HelpUrl
                                            : AddinConfig.Instance.HelpUrl
                                      : AddinConfig.Instance.HelpUrl;
                //Support Email
                txtSupportEmail.Text = Preferences.getInstance() != null
                                           ? !String.IsNullOrEmpty(Preferences.getInstance().SupportEmail)
                                                 ? Preferences.getInstance().SupportEmail
                                                 : AddinConfig.Instance.SupportEmail
                                           : AddinConfig.Instance.SupportEmail;
                // 2. log Settings
                txtLoaderLogDirectoryName.Text = AddinConfig.Instance.LoaderLogDirectoryName;
                txtLogDirectoryName.Text = AddinConfig.Instance.LogDirectoryName;
            }
            else
            {
                MessageBox.Show("Failed to initialise AddIn Config");
            }
        }

        private void initPreferences()
        {
            Preferences.initConfig(AddinConfig.Instance.MailServer);
        }

        private void initialiseHelp()
        {
            // Navigation is skipped in integration mode. When called from another thread, the
            // method re-invokes itself on the UI thread before touching the browser.
            if (!RtdLocalConfig.Instance.IsIntegrationMode)
            {
                if (!this.InvokeRequired)
                {
                    webHelp.Navigate(Preferences.getInstance() != null
                                         ? !string.IsNullOrEmpty(Preferences.getInstance().HelpUrl)
                                               ? Preferences.getInstance().GetHelpUrl()
                                               : AddinConfig.Instance.GetHelpUrl()
                                         : AddinConfig.Instance.GetHelpUrl());
                }
                else
                {
                    Invoke(new ThreadStart(initialiseHelp));
                }
            }
        }

        private void setupEmailControl()
        {
            // Status is prefilled with the toolkit version line so every enquiry carries it. The
            // event subscriptions route errors to ErrorHandler and confirm a sent mail.
            supportEmailCtrl.Reason = SupportEmail.EmailReason.Other;
            updateEmailControlFromAddinConfig();
            System.Text.StringBuilder status = new System.Text.StringBuilder();
            status.AppendFormat("MITEZA Securities Finance Toolkit Version: {0}{1}", ClientInfo.Version.ToString(3), Environment.NewLine);
            supportEmailCtrl.Status = status.ToString();

            supportEmailCtrl.RaiseError += supportEmailCtrl_OnRaiseError;
            supportEmailCtrl.LogError += supportEmailCtrl_OnLogError;
            supportEmailCtrl.MailServerTextChanged += supportEmailCtrl_OnMailServerTextChanged;
            supportEmailCtrl.MailSent += supportEmailCtrl_OnMailSent;
            supportEmailCtrl.EmailAddressChanged += supportEmailCtrl_OnEmailAddressChanged;
        }

        private void updateEmailControlFromAddinConfig()
        {
            // The support address follows the same precedence as the Help URL: a non-empty
            // Preferences value, else AddinConfig.
            supportEmailCtrl.LogDirectoryName = AddinConfig.Instance.LogDirectoryName;
            supportEmailCtrl.LoaderLogDirectoryName = AddinConfig.Instance.LoaderLogDirectoryName;
            supportEmailCtrl.SupportEmailAddress = Preferences.getInstance() != null
                                                       ? !String.IsNullOrEmpty(Preferences.getInstance().SupportEmail)
                                                             ? Preferences.getInstance().SupportEmail
                                                             : AddinConfig.Instance.SupportEmail
                                                       : AddinConfig.Instance.SupportEmail;
        }

        /// <summary>
        /// Adds eight fixed levels to the combo, then selects the one GetLevel returns for the
        /// stored string. A level that matches none of the added items leaves nothing selected.
        /// </summary>
        private void populateLogLevel(ComboBox combo, string levelString)
        {
            combo.Items.Add(NSpring.Logging.Level.All);
            combo.Items.Add(NSpring.Logging.Level.Config);
            combo.Items.Add(NSpring.Logging.Level.Debug);
            combo.Items.Add(NSpring.Logging.Level.Exception);
            combo.Items.Add(NSpring.Logging.Level.Info);
            combo.Items.Add(NSpring.Logging.Level.None);
            combo.Items.Add(NSpring.Logging.Level.Verbose);
            combo.Items.Add(NSpring.Logging.Level.Warning);
            if (levelString != null && levelString.Trim().Length > 0)
            {
                NSpring.Logging.Level level = NSpring.Logging.Level.GetLevel(levelString);
                combo.SelectedItem = level;
            }
        }

        private void generateBackgroundWorker()
        {
            // Progress and cancellation support are enabled. DoWork returns early only when a
            // cancellation is already pending as it starts.
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.DoWork += handleTestConnectionAsyncBegin;
            m_backgroundWorker.RunWorkerCompleted += handleTestConnectionAsyncCompleted;
        }

        private void handleApiCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // The exception is logged in full and its ToString text is appended to the output.
                // The running state is then cleared and the caret moved to the start of the text.
                LogConnectionTestMessage(e.Error, MessageType.ERROR);
            }
            setConnectionTestState(false);
            txtMessage.Select(0, 0);
        }

        private void populateRtdLocalConfigInstanceFromForm()
        {
            // The Invoke call is synchronous, so a worker-thread caller continues only after these
            // values have been copied on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new ThreadStart(populateRtdLocalConfigInstanceFromForm));
            }
            else
            {
                RtdLocalConfig.Instance.ApiUrl = txtApiUrl.Text;
                RtdLocalConfig.Instance.EnableHttpCompression = chkEnableHttpCompression.Checked;
                RtdLocalConfig.Instance.EventLogEnabled = chkEventLogEnabled.Checked;
                // The selected Level's Name is stored. A blank level string in the config leaves
                // nothing selected, and then the config keeps its level.
                RtdLocalConfig.Instance.LogEventLogLevel = ((NSpring.Logging.Level)cboLogEventLogLevel.SelectedItem)?.Name ?? RtdLocalConfig.Instance.LogEventLogLevel;
                RtdLocalConfig.Instance.LogFileEnabled = chkLogFileEnabled.Checked;
                RtdLocalConfig.Instance.LogFileLevel = ((NSpring.Logging.Level)cboLogFileLevel.SelectedItem)?.Name ?? RtdLocalConfig.Instance.LogFileLevel;
                RtdLocalConfig.Instance.EnableLanOverride = chkOverrideLanSettings.Checked;
                RtdLocalConfig.Instance.EnableManualPac = radManualPac.Checked;
                RtdLocalConfig.Instance.EnableManualProxy = radManualProxy.Checked;
                RtdLocalConfig.Instance.EnableNoProxy = radNoProxy.Checked;
                // Proxy address and PAC uri are stored trimmed. The radio flags are stored as
                // shown, so exactly one is true once any radio has been checked.
                RtdLocalConfig.Instance.HttpProxyAddress = txtProxyServerAddress.Text.Trim();
                RtdLocalConfig.Instance.PacUri = txtPacUri.Text.Trim();
            }
        }

        private void populatePreferencesFromForm()
        {
            if (InvokeRequired)
            {
                Invoke(new ThreadStart(populatePreferencesFromForm));
            }
            else
            {
                // NumericUpDown values are decimals with no decimal places here, so
                // Convert.ToInt32 yields the whole number; 0 is kept as the server-default marker
                // shown beside the inputs.
                Preferences.getInstance().ClientCurrencyISO = txtClientCurrency.Text;
                Preferences.getInstance().QueryBatchSize = Convert.ToInt32(numQueryBatchSize.Value);
                Preferences.getInstance().QueryTimeout = Convert.ToInt32(numQueryTimeout.Value);
                Preferences.getInstance().MailServer = txtMailServer.Text.Trim();
            }
        }

        private void populateAddinConfigInstanceFromForm()
        {
            if (InvokeRequired)
            {
                Invoke(new ThreadStart(populateAddinConfigInstanceFromForm));
            }
            else
            {
                AddinConfig.Instance.HelpUrl = txtHelpUrl.Text.Trim();
                AddinConfig.Instance.SupportEmail = txtSupportEmail.Text.Trim();
                AddinConfig.Instance.LoaderLogDirectoryName = txtLoaderLogDirectoryName.Text.Trim();
                AddinConfig.Instance.LogDirectoryName = txtLogDirectoryName.Text.Trim();
                // Assigning the bound list back carries feed rows added or removed in the grid
                // into what saveXmlToFilePreserveFormatting writes.
                AddinConfig.Instance.FeedItems = dgvFeedItems.DataSource as BindingList<FeedItem>;
            }
        }

        private void setConnectionTestState(bool running)
        {
            pbRunning.Visible = running;
            // While a test runs, both test buttons are disabled. For example, with running false
            // and an empty output box, Save, Clear and Copy are disabled until text arrives.
            btnRunTest.Enabled = btnRunQuickTest.Enabled = !running;
            btnSaveMessage.Enabled = btnClear.Enabled = btnCopy.Enabled = !running && !String.IsNullOrEmpty(txtMessage.Text);
        }

        private void setRtdConfigState(bool enabled)
        {
            // Only the full test button is set here; the quick test button is governed by
            // setConnectionTestState.
            btnRunTest.Enabled = btnSaveRtdLocalConfig.Enabled = tlpRTD.Enabled = enabled;
        }

        private void setAddinConfigState(bool enabled)
        {
            btnSaveAddinConfig.Enabled = pnlAddinConfig.Enabled = enabled;
        }

        private void testConnection()
        {
            // Expects generateBackgroundWorker and the test type to have been set first; the
            // worker must not already be busy.
            m_backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// One value per menu button and per function panel that setContentState switches between.
        /// </summary>
        private enum AdminFunction
        {
            Preferences,
            RTD,
            Addin,
            Email,
            LiveHelp
        }

        private enum TestType
        {
            Full,
            Quick
        }

        private void setContentState(AdminFunction func)
        {
            // Layout is suspended so the dock and visibility changes apply in one pass. Each case
            // fills the chosen panel, hides the other four, presses its button and releases the
            // rest.
            SuspendLayout();
            switch (func)
            {
                case AdminFunction.Preferences:
                    pnlPreferences.Dock = DockStyle.Fill;
                    rbPreferences.IsPressed = pnlPreferences.Visible = true;
                    tlpRTD.Visible = pnlAddinConfig.Visible = supportEmailCtrl.Visible = pnlLiveHelp.Visible = false;
                    rbRtdConfig.IsPressed = rbAddin.IsPressed = rbEmail.IsPressed = rbLiveHelp.IsPressed = false;
                    setInfoDetails(PREFERENCES_HEADER, PREFERENCES_DESCRIPTION);
                    break;
                case AdminFunction.RTD:
                    tlpRTD.Dock = DockStyle.Fill;
                    rbRtdConfig.IsPressed = tlpRTD.Visible = true;
                    pnlAddinConfig.Visible = supportEmailCtrl.Visible = pnlLiveHelp.Visible = pnlPreferences.Visible = false;
                    rbAddin.IsPressed = rbEmail.IsPressed = rbLiveHelp.IsPressed = rbPreferences.IsPressed = false;
                    setInfoDetails(RTD_CONFIG_HEADER, RTD_CONFIG_DESCRIPTION);
                    // Only the RTD page recomputes the proxy control states when shown, because
                    // they depend on values loaded at startup.
                    setProxyOptionState();
                    break;
                case AdminFunction.Addin:
                    pnlAddinConfig.Dock = DockStyle.Fill;
                    rbAddin.IsPressed = pnlAddinConfig.Visible = true;
                    tlpRTD.Visible = supportEmailCtrl.Visible =  pnlLiveHelp.Visible = pnlPreferences.Visible = false;
                    rbRtdConfig.IsPressed = rbEmail.IsPressed = rbLiveHelp.IsPressed = rbPreferences.IsPressed = false;
                    setInfoDetails(ADDIN_CONFIG_HEADER, ADDIN_CONFIG_DESCRIPTION);
                    break;
                case AdminFunction.Email:
                    supportEmailCtrl.Dock = DockStyle.Fill;
                    rbEmail.IsPressed = supportEmailCtrl.Visible = true;
                    tlpRTD.Visible = pnlAddinConfig.Visible = pnlLiveHelp.Visible = pnlPreferences.Visible = false;
                    rbRtdConfig.IsPressed = rbAddin.IsPressed = rbLiveHelp.IsPressed = rbPreferences.IsPressed = false;
                    setInfoDetails(EMAIL_HEADER, EMAIL_DESCRIPTION);
                    break;
                case AdminFunction.LiveHelp:
                    pnlLiveHelp.Dock = DockStyle.Fill;
                    rbLiveHelp.IsPressed = pnlLiveHelp.Visible = true;
                    tlpRTD.Visible = pnlAddinConfig.Visible = supportEmailCtrl.Visible = pnlPreferences.Visible = false;
                    rbRtdConfig.IsPressed = rbAddin.IsPressed = rbEmail.IsPressed = rbPreferences.IsPressed = false;
                    setInfoDetails(LIVE_HELP_HEADER, LIVE_HELP_DESCRIPTION);
                    break;
            }
            ResumeLayout();
            Refresh();
        }

        private void setInfoDetails(string header, string description)
        {
            lblInfoHeader.Text = header;
            lblInfoDescription.Text = description;
        }

        private void LogConnectionTestMessage(Exception exception, MessageType severity)
        {
            // The full exception goes to the log, and its ToString text, including type and stack
            // trace, goes to the output box.
            LoggingHelper.LogError(exception);
            LogConnectionTestMessage(exception.ToString(), severity);
        }

        private delegate void LogConnectionTestMessageCallBack(string message, MessageType severity);

        private void LogConnectionTestMessage(string message, MessageType severity)
        {
            // Worker-thread callers block in Invoke until the line is appended on the UI thread,
            // which keeps the lines in the order they were raised.
            if (InvokeRequired)
            {
                LogConnectionTestMessageCallBack callback = LogConnectionTestMessage;
                Invoke(callback, new object[] { message, severity });
                return;
            }
            try
            {
                // Each message becomes one line. Any exception from appending is swallowed, so
                // output failures never reach the running test.
                txtMessage.AppendText(String.Format("{0}{1}", message, Environment.NewLine));
            }
            catch
            {
            }
        }

        private void rbPreferences_Click(object sender, EventArgs e)
        {
            setContentState(AdminFunction.Preferences);
        }
    }
}
