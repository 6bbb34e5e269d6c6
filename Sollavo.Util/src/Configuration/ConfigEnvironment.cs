using System;
using Sollavo.Util.Configuration.DataModel;

namespace Sollavo.Util.Configuration
{
    /// <summary>
    /// The environment that EnvironmentConfigHelper found, shared through Instance.
    /// </summary>
    public class ConfigEnvironment
    {
        public ConfigEnvironment(EnvironmentIdentificationConfig identificationConfig, string environmentNamespace)
        {
            IdentificationConfig = identificationConfig;
            EnvironmentNamespace = environmentNamespace;
        }

        public static ConfigEnvironment Instance { get; set; }

        public EnvironmentIdentificationConfig IdentificationConfig { get; private set; }

        /// <summary>
        /// The namespace the caller gave, or null.
        /// </summary>
        public string EnvironmentNamespace { get; private set; }
    }

    /// <summary>
    /// Raised where no environment identification file is found.
    /// </summary>
    public class EnvironmentConfigException : Exception
    {
        public EnvironmentConfigException(string message) : base(message)
        {
        }
    }
}
