// Stand-in for the integration shell, the host program that hands its user's last login to the
// toolkit. It is not rebuilt: this reads the login's proxy settings from where such a shell keeps
// them on this machine, the current user's registry key Software\ZenreVex, with the values
// DoNotUseProxy and ManualProxy ("true"/"false"), Proxy, ProxyUserName, ProxyDomain and ProxyPassword.
using Microsoft.Win32;

namespace Caldera.ShellHandler
{
    public interface ILoginDetails
    {
        bool? DoNotUseProxyEnabled { get; }
        bool? ManualProxyEnabled { get; }
        string Proxy { get; }
        string ProxyUserName { get; }
        string ProxyDomain { get; }
        string ProxyPassword { get; }
    }

    public class RtdLoginFactory
    {
        public const string REG_KEY_LOGIN = "Software\\ZenreVex";

        /// <summary>
        /// The settings of the shell's last login; each is null where the shell holds none.
        /// </summary>
        public ILoginDetails LastKnownLoginDetails
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_KEY_LOGIN, false))
                {
                    return new LoginDetails(key);
                }
            }
        }

        private class LoginDetails : ILoginDetails
        {
            public LoginDetails(RegistryKey key)
            {
                DoNotUseProxyEnabled = flag(key, "DoNotUseProxy");
                ManualProxyEnabled = flag(key, "ManualProxy");
                Proxy = text(key, "Proxy");
                ProxyUserName = text(key, "ProxyUserName");
                ProxyDomain = text(key, "ProxyDomain");
                ProxyPassword = text(key, "ProxyPassword");
            }

            public bool? DoNotUseProxyEnabled { get; private set; }
            public bool? ManualProxyEnabled { get; private set; }
            public string Proxy { get; private set; }
            public string ProxyUserName { get; private set; }
            public string ProxyDomain { get; private set; }
            public string ProxyPassword { get; private set; }

            private static string text(RegistryKey key, string name)
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? null : value.ToString();
            }

            private static bool? flag(RegistryKey key, string name)
            {
                bool value;
                return bool.TryParse(text(key, name), out value) ? value : (bool?)null;
            }
        }
    }
}
