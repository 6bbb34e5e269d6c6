using System;
using System.Reflection;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// Static properties common to all Talvelix client applications
    /// </summary>
    public static class ClientInfo
    {
        #region Static Fields and Constants 

        /// <summary>
        /// Defines the current version of the TalvelixClient assemblies
        /// </summary>
        public static Version Version
        {
            get
            {
                // Reports the version of the assembly holding this class, not of the calling
                // application.
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                return assembly.GetName().Version;

            }
        }

        /// <summary>
        /// Returns the name of the common client configuration file
        /// </summary>
        public static string ConfigName
        {
            // Fixed file name shared by all clients, not derived from the running assembly.
            get { return "TorreVex.dll.config"; }
        }

        #endregion Static Fields and Constants 
    }
}
