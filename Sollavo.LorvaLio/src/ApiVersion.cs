using System.Xml.Serialization;

namespace Sollavo.LorvaLio
{
    /// <summary>
    /// The version of the data service's API that a client speaks, such as "1.1".
    /// </summary>
    public class ApiVersion
    {
        public ApiVersion()
        {
        }

        public ApiVersion(string version)
        {
            Version = version;
        }

        /// <summary>
        /// Written as the element's text, so it reads back as it was written.
        /// </summary>
        [XmlText]
        public string Version { get; set; }

        public override string ToString()
        {
            return Version;
        }
    }
}
