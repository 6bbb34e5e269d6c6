using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Sollavo.TalvelixComAddin.DataModel;
using Sollavo.TorreVex;
using Sollavo.TorreVex.DataModel;
using Sollavo.Util.Serialization;

namespace Sollavo.TalvelixComAddin
{
    /// <summary>
    /// Singleton settings of the add-in, loaded from addin_config.xml beside the assembly, in the
    /// same way as RtdLocalConfig.
    /// </summary>
    [XmlRoot("AddinConfig")]
    public class AddinConfig
    {
        private static AddinConfig s_instance;

        private AddinConfig()
        {
            FeedItems = new BindingList<FeedItem>();
        }

        public static AddinConfig Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (typeof(AddinConfig))
                    {
                        if (s_instance == null && !init())
                        {
                            s_instance = new AddinConfig();
                        }
                    }
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Loads the file into Instance; false where the file is missing.
        /// </summary>
        public static bool init()
        {
            string filename = GetFileName();
            if (!File.Exists(filename)) return false;
            s_instance = ObjectXmlSerializationHelper<AddinConfig>.load(filename);
            return true;
        }

        [XmlArray("FeedItems"), XmlArrayItem("FeedItem")]
        public BindingList<FeedItem> FeedItems { get; set; }

        public string HelpUrl { get; set; }

        public string SupportEmail { get; set; }

        public string MailServer { get; set; }

        public string LoaderLogDirectoryName { get; set; }

        public string LogDirectoryName { get; set; }

        /// <summary>
        /// The help URL, with tracking added to a known live-chat link as Preferences adds it.
        /// </summary>
        public string GetHelpUrl()
        {
            return new Preferences { HelpUrl = HelpUrl }.GetHelpUrl();
        }

        /// <summary>
        /// addin_config.xml in the folder of this assembly.
        /// </summary>
        public static string GetFileName()
        {
            UriBuilder uri = new UriBuilder(typeof(AddinConfig).Assembly.CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\addin_config.xml";
        }

        /// <summary>
        /// Writes the values back into the existing file, keeping the rest of it and its layout;
        /// the feed items are written one to a line.
        /// </summary>
        public static void saveXmlToFilePreserveFormatting()
        {
            string filename = GetFileName();
            if (!File.Exists(filename)) return;

            XDocument xDoc = XDocument.Load(filename, LoadOptions.PreserveWhitespace);
            RtdLocalConfig.updateElement(xDoc.Root, "HelpUrl", s_instance.HelpUrl);
            RtdLocalConfig.updateElement(xDoc.Root, "SupportEmail", s_instance.SupportEmail);
            RtdLocalConfig.updateElement(xDoc.Root, "MailServer", s_instance.MailServer);
            RtdLocalConfig.updateElement(xDoc.Root, "LoaderLogDirectoryName", s_instance.LoaderLogDirectoryName);
            RtdLocalConfig.updateElement(xDoc.Root, "LogDirectoryName", s_instance.LogDirectoryName);

            if (xDoc.Root.Element("FeedItems") == null) RtdLocalConfig.updateElement(xDoc.Root, "FeedItems", "");
            XElement feedItems = xDoc.Root.Element("FeedItems");
            feedItems.RemoveNodes();
            foreach (FeedItem item in s_instance.FeedItems)
            {
                feedItems.Add(new XText(Environment.NewLine + "\t\t"),
                              new XElement("FeedItem", new XAttribute("DisplayName", item.DisplayName ?? ""), new XAttribute("Url", item.Url ?? "")));
            }
            feedItems.Add(new XText(Environment.NewLine + "\t"));
            xDoc.Save(filename);
        }
    }
}
