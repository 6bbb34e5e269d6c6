using System.Xml.Serialization;

namespace Sollavo.TalvelixComAddin.DataModel
{
    /// <summary>
    /// A data feed that the add-in lists: its name and address.
    /// </summary>
    public class FeedItem
    {
        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string Url { get; set; }
    }
}
