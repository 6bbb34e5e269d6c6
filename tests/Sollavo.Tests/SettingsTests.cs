/*
 * Exercises the settings stores against real files: the RTD local config XML, the Preferences XML
 * under the documents folder, the shared login data file and the message-suppression helper. Each
 * test seeds or deletes its file, calls a static init or load entry point, then asserts on the
 * singleton or returned object. The tests therefore share files and process-wide singletons rather
 * than isolated instances. In each Preferences test, initConfig runs before getInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Sollavo.TorreVex;
using Sollavo.TorreVex.DataModel;
using Xunit;

namespace Sollavo.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Built from the user's documents folder; SupportEmailTests reuses it so both classes work
        /// in the same folder.
        /// </summary>
        internal static readonly string ToolkitFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MITEZA Securities Finance Toolkit");

        [Fact]
        public void RtdLocalConfigIsLoadedAndSavedKeepingItsLayout()
        {
            // The path comes from the config class itself, so the test writes exactly the file
            // init reads. The comment, tabs and xml:space="preserve" are there to check that
            // saving keeps that layout.
            string file = RtdLocalConfig.GetFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RtdLocalConfig xml:space=\"preserve\">\n" +
                "\t<!-- the data service -->\n\t<ApiUrl>http://localhost/TalvelixApi</ApiUrl>\n\t<ApiVersion>1.1</ApiVersion>\n" +
                "\t<LogFileEnabled>true</LogFileEnabled>\n\t<EnableManualProxy>true</EnableManualProxy>\n\t<IsIntegrationMode>true</IsIntegrationMode>\n" +
                "\t<QueryBatchSize>500</QueryBatchSize>\n\t<QueryTimeout>30</QueryTimeout>\n</RtdLocalConfig>\n");
            try
            {
                Assert.True(RtdLocalConfig.init());
                RtdLocalConfig config = RtdLocalConfig.Instance;
                Assert.Equal("1.1", config.ApiVersion.Version);
                Assert.True(config.LogFileEnabled);
                Assert.True(config.IsIntegrationMode);
                // LogFileLevel is absent from the seeded file, so Info here is the default rather
                // than a file value.
                Assert.Equal("Info", config.LogFileLevel);
                Assert.Equal(500, config.QueryBatchSize);
                Assert.Equal(30, config.QueryTimeout);

                // One existing element changes and one absent element is set, so saving must both
                // edit in place and append.
                config.ApiUrl = "http://127.0.0.1:8080/TalvelixApi";
                config.EnableHttpCompression = true;
                RtdLocalConfig.saveXmlToFilePreserveFormatting();

                string saved = File.ReadAllText(file);
                // The comment and indentation around the rewritten ApiUrl must survive, showing
                // the save edits the loaded document instead of writing a fresh one.
                Assert.Contains("\t<!-- the data service -->\n\t<ApiUrl>http://127.0.0.1:8080/TalvelixApi</ApiUrl>\n\t<ApiVersion>1.1</ApiVersion>", saved);
                Assert.Contains("<IsIntegrationMode>true</IsIntegrationMode>", saved);
                Assert.Contains("\t<EnableHttpCompression>true</EnableHttpCompression>", saved);
                Assert.True(RtdLocalConfig.init());
                Assert.True(RtdLocalConfig.Instance.EnableHttpCompression);
                Assert.Equal("http://127.0.0.1:8080/TalvelixApi", RtdLocalConfig.Instance.ApiUrl);
            }
            finally
            {
                File.Delete(file);
            }
            // With the file deleted in the finally block, init is expected to return false rather
            // than throw.
            Assert.False(RtdLocalConfig.init());
        }

        [Fact]
        public void PreferencesAreSavedAndLoaded()
        {
            // Deleting first makes initConfig create the file from defaults, which is why
            // QueryBatchSize then reads -1.
            string file = Path.Combine(ToolkitFolder, "Preferences.xml");
            if (File.Exists(file)) File.Delete(file);
            Preferences.initConfig("addin.mail.example");
            Assert.True(File.Exists(file));

            Preferences preferences = Preferences.getInstance();
            Assert.Equal(-1, preferences.QueryBatchSize);
            preferences.QueryBatchSize = 50;
            preferences.MailServer = "smtp.example:2525";
            preferences.SuppressedMessages.Add(new Message((int)MessageHelper.SuppressableMessages.Offline, 1));
            preferences.saveConfig();

            // Reinitialising with another mail server reads the saved values back from the file,
            // while AddinConfigMailServer follows the new argument, not the file.
            Preferences.initConfig("other.mail.example");
            preferences = Preferences.getInstance();
            Assert.Equal(50, preferences.QueryBatchSize);
            Assert.Equal("smtp.example:2525", preferences.MailServer);
            Assert.Equal("other.mail.example", preferences.AddinConfigMailServer);
            Assert.True(MessageHelper.IsMessageSuppressed(preferences.SuppressedMessages, MessageHelper.SuppressableMessages.Offline));
        }

        [Fact]
        public void HelpUrlGetsTheLiveChatQueryOnce()
        {
            // The leading space is trimmed. For the live-chat URL the query gains buttonOrigin,
            // the URL-encoded email (@ becomes %40) and suppliedProduct.
            Preferences preferences = new Preferences { HelpUrl = " https://livechat.example/chat" };
            Assert.Equal("https://livechat.example/chat?buttonOrigin=MSF&suppliedEmail=ann%40fund.example&suppliedProduct=SFT", preferences.GetHelpUrl("ann@fund.example"));
            // Keys already present are not doubled: id=2 stays first, the managed keys are
            // re-added once in a fixed order, and with no email suppliedEmail is empty.
            preferences.HelpUrl = "https://livechat.example/chat?buttonOrigin=MSF&id=2&suppliedProduct=SFT";
            Assert.Equal("https://livechat.example/chat?id=2&buttonOrigin=MSF&suppliedEmail=&suppliedProduct=SFT", preferences.GetHelpUrl());
            preferences.HelpUrl = "https://help.example/page?id=1";
            Assert.Equal("https://help.example/page?id=1", preferences.GetHelpUrl("ann@fund.example"));
            preferences.HelpUrl = null;
            Assert.Null(preferences.GetHelpUrl());
        }

        [Fact]
        public void PreferencesAreReloadedWhenTheFileChanges()
        {
            Preferences.initConfig(null);
            Preferences preferences = Preferences.getInstance();
            preferences.QueryTimeout = 30;
            preferences.saveConfig();
            string file = Path.Combine(ToolkitFolder, "Preferences.xml");
            // The file is edited behind the loaded singleton, and its write time is pushed a
            // minute ahead so it reads as newer. getInstance is expected to return the edited
            // value after the pause of just over a second.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<QueryTimeout>30</QueryTimeout>", "<QueryTimeout>45</QueryTimeout>"));
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Thread.Sleep(1100);
            Assert.Equal(45, Preferences.getInstance().QueryTimeout);
            Assert.Same(Preferences.getInstance(), Preferences.getInstance());
        }

        [Fact]
        public void SharedDataIsWrittenReadBackAndHousekept()
        {
            // No save is called: setting properties is expected to persist them, and
            // DeserializeFromXml then reads them back.
            SharedData data = new SharedData();
            data.IsLoggedIn = true;
            data.UserName = "ann";
            data.Permissions = new[] { "Internal" };
            data.LoggedInUserEmail = "ann@fund.example";

            SharedData read = SharedData.DeserializeFromXml();
            Assert.True(read.IsLoggedIn);
            Assert.Equal("ann", read.UserName);
            Assert.Equal("ann@fund.example", read.LoggedInUserEmail);
            Assert.True(read.IsInternalUser);

            data.IsLoggedIn = false;
            Assert.Equal("", SharedData.DeserializeFromXml().UserName);

            // A DXLAPI temp file aged two months plays stale storage; HouseKeep must delete it yet
            // keep the current StoragePath file.
            string old = Path.Combine(Path.GetTempPath(), "DXLAPI" + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(old, "");
            File.SetLastWriteTime(old, DateTime.Now.AddMonths(-2));
            SharedData.HouseKeep();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(SharedData.StoragePath));
            SharedData.DeleteFile();
            Assert.False(File.Exists(SharedData.StoragePath));
            Assert.Null(SharedData.DeserializeFromXml());
        }

        [Fact]
        public void SuppressedMessagesGiveTheirStoredResult()
        {
            // Each Message pairs a suppressable message id with its stored result. An unlisted id
            // or a null list reads as not suppressed, and its result reads as 0.
            List<Message> messages = new List<Message> { new Message((int)MessageHelper.SuppressableMessages.LoginSuccess, 6) };
            Assert.True(MessageHelper.IsMessageSuppressed(messages, MessageHelper.SuppressableMessages.LoginSuccess));
            Assert.False(MessageHelper.IsMessageSuppressed(messages, MessageHelper.SuppressableMessages.Online));
            Assert.False(MessageHelper.IsMessageSuppressed(null, MessageHelper.SuppressableMessages.Online));
            Assert.Equal(6, MessageHelper.GetSuppressedResult(messages, MessageHelper.SuppressableMessages.LoginSuccess));
            Assert.Equal(0, MessageHelper.GetSuppressedResult(messages, MessageHelper.SuppressableMessages.Online));
        }
    }
}
