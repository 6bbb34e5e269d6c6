/*
 * Checks two parts of the COM add-in. The first test has AddinConfig read an XML settings file,
 * change it, save it and read it back, with the file's layout kept. The second test checks the
 * text that ranking items show. The first test writes its own file at the path that
 * AddinConfig.GetFileName gives and deletes it afterwards. It ends by checking that init reports
 * failure once that file is gone.
 */
using System.IO;
using Sollavo.LorvaLio.DataModel;
using Sollavo.TalvelixComAddin;
using Sollavo.TalvelixComAddin.DataModel;
using Sollavo.TalvelixComAddin.Forms;
using Xunit;

namespace Sollavo.Tests
{
    public class AddinTests
    {
        [Fact]
        public void AddinConfigFeedItemsAreEditedAndSavedKeepingTheFile()
        {
            string file = AddinConfig.GetFileName();
            // The file holds a comment, tabs, newlines and an Extra element that the config does
            // not model, so the saved-file checks can show that the save keeps what it does not
            // understand.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AddinConfig>\n\t<!-- feeds -->\n\t<FeedItems>\n" +
                "\t\t<FeedItem DisplayName=\"Prices\" Url=\"http://127.0.0.1/prices\" />\n\t\t<FeedItem DisplayName=\"Loans\" Url=\"http://127.0.0.1/loans\" />\n" +
                "\t</FeedItems>\n\t<HelpUrl>https://help.example/</HelpUrl>\n\t<LogDirectoryName>Logs</LogDirectoryName>\n\t<Extra>kept</Extra>\n</AddinConfig>\n");
            try
            {
                Assert.True(AddinConfig.init());
                AddinConfig config = AddinConfig.Instance;
                Assert.Equal(2, config.FeedItems.Count);
                Assert.Equal("Logs", config.LogDirectoryName);

                config.FeedItems.RemoveAt(0);
                FeedItem added = config.FeedItems.AddNew();
                added.DisplayName = "News";
                added.Url = "http://127.0.0.1/news";
                config.SupportEmail = "help@fund.example";
                // The save follows one removed feed, one added feed and a new SupportEmail value,
                // so all three kinds of change reach the file.
                AddinConfig.saveXmlToFilePreserveFormatting();

                string saved = File.ReadAllText(file);
                // The comment and the tab layout under the root still being there show that the
                // file was edited in place rather than serialised afresh.
                Assert.Contains("<AddinConfig>\n\t<!-- feeds -->\n\t<FeedItems>", saved);
                Assert.Contains("\t<Extra>kept</Extra>\n", saved);
                Assert.Contains("\t<SupportEmail>help@fund.example</SupportEmail>", saved);
                Assert.True(AddinConfig.init());
                // After the reload, the first feed is gone and the new one comes last, so the
                // expected order is Loans then News.
                Assert.Equal(new[] { "Loans", "News" }, System.Linq.Enumerable.Select(AddinConfig.Instance.FeedItems, item => item.DisplayName));
                Assert.Equal("http://127.0.0.1/news", AddinConfig.Instance.FeedItems[1].Url);
                Assert.Equal("https://help.example/", AddinConfig.Instance.GetHelpUrl());
            }
            finally
            {
                File.Delete(file);
            }
            // With the file deleted, init is expected to return false rather than throw.
            Assert.False(AddinConfig.init());
        }

        [Fact]
        public void RankingItemsShowTheirMeasure()
        {
            // The test expects a leading "Top By" or "bottom by" to be dropped in any letter case.
            // It expects "None" and an empty RankMaximum to show "<Default>" and an item with no
            // RankMaximum to fall back to the type's full name.
            Assert.Equal("Revenue", new AccountPerformanceDisplayItem(new RankMaximum("Top By Revenue")).ToString());
            Assert.Equal("Fees", new AccountPerformanceDisplayItem(new RankMaximum("bottom by Fees")).ToString());
            Assert.Equal("<Default>", new AccountPerformanceDisplayItem(new RankMaximum("None")).ToString());
            Assert.Equal("<Default>", new AccountPerformanceDisplayItem(new RankMaximum()).ToString());
            Assert.Equal("Exposure", new AccountPerformanceDisplayItem(new RankMaximum("Exposure")).ToString());
            Assert.Equal(typeof(AccountPerformanceDisplayItem).FullName, new AccountPerformanceDisplayItem(null).ToString());
        }
    }
}
