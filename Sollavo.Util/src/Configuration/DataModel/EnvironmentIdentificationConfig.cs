using System.Xml.Serialization;

namespace Sollavo.Util.Configuration.DataModel
{
    /// <summary>
    /// The contents of EnvironmentIdentificationConfig.xml: which system variable names the
    /// environment's configuration folder, and the environment's namespace.
    /// </summary>
    [XmlRoot("EnvironmentIdentificationConfig")]
    public class EnvironmentIdentificationConfig
    {
        public string EnvironmentConfigPathSystemVariable { get; set; }

        public string EnvironmentNamespace { get; set; }
    }
}
