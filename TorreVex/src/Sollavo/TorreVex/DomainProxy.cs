using System;
using System.EnterpriseServices.Internal;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// This class allows us to do COM registration
    /// </summary>
    public class DomainProxy : MarshalByRefObject
    {

        /// <summary>
        /// Unregisters the assembly from the COM+ catalog.
        /// </summary>
        /// <param name="assemblyPath"></param>
        public void UnregisterAssembly(string assemblyPath)
        {
            // The object derives from MarshalByRefObject, so a caller can create it in another
            // AppDomain and run the unregistration there.
            Publish p = new Publish();
            p.UnRegisterAssembly(assemblyPath);
        }
    }
}
