using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Jint;

namespace Sollavo.Util.Web.AutoProxy
{
    /// <summary>
    /// Finds the proxy for a URL by running a proxy auto-config (PAC) file.
    /// </summary>
    public static class AutoProxy
    {
        /// <summary>
        /// Reads the PAC file (an http or file URI), runs its FindProxyForURL for the URL and
        /// returns the proxies it names as "host:port;host:port", or empty for DIRECT.
        /// </summary>
        /// <exception cref="AutoProxyException">the file can't be read or run</exception>
        public static string GetProxyForUrlUsingPac(string url, string pacUri)
        {
            string script;
            try
            {
                using (WebClient client = new WebClient())
                {
                    script = client.DownloadString(pacUri);
                }
            }
            catch (Exception ex)
            {
                throw new AutoProxyException("Unable to read the PAC file " + pacUri, ex);
            }

            string result;
            try
            {
                Engine engine = new Engine();
                addHelperFunctions(engine);
                result = engine.Execute(script).Invoke("FindProxyForURL", url, new Uri(url).Host).ToString();
            }
            catch (Exception ex)
            {
                throw new AutoProxyException("Unable to run the PAC file " + pacUri, ex);
            }

            // The result is a list such as "PROXY a:8080; SOCKS b:1080; DIRECT".
            IEnumerable<string> proxies = result.Split(';')
                .Select(entry => entry.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length == 2 && !parts[0].Equals("DIRECT", StringComparison.OrdinalIgnoreCase))
                .Select(parts => parts[1]);
            return string.Join(";", proxies);
        }

        /// <summary>
        /// The helper functions that PAC files call.
        /// </summary>
        private static void addHelperFunctions(Engine engine)
        {
            engine.SetValue("isPlainHostName", new Func<string, bool>(host => !host.Contains(".")));
            engine.SetValue("dnsDomainIs", new Func<string, string, bool>((host, domain) => host.EndsWith(domain, StringComparison.OrdinalIgnoreCase)));
            engine.SetValue("localHostOrDomainIs", new Func<string, string, bool>((host, hostDomain) =>
                host.Equals(hostDomain, StringComparison.OrdinalIgnoreCase) || (!host.Contains(".") && hostDomain.StartsWith(host + ".", StringComparison.OrdinalIgnoreCase))));
            engine.SetValue("dnsDomainLevels", new Func<string, int>(host => host.Count(c => c == '.')));
            engine.SetValue("shExpMatch", new Func<string, string, bool>((text, pattern) =>
                Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase)));
            engine.SetValue("dnsResolve", new Func<string, string>(host => { IPAddress address = resolve(host); return address == null ? null : address.ToString(); }));
            engine.SetValue("isResolvable", new Func<string, bool>(host => resolve(host) != null));
            engine.SetValue("myIpAddress", new Func<string>(() => { IPAddress address = resolve(Dns.GetHostName()); return address == null ? "127.0.0.1" : address.ToString(); }));
            engine.SetValue("isInNet", new Func<string, string, string, bool>((host, pattern, mask) =>
            {
                IPAddress address = resolve(host);
                if (address == null) return false;
                byte[] hostBytes = address.GetAddressBytes(), patternBytes = IPAddress.Parse(pattern).GetAddressBytes(), maskBytes = IPAddress.Parse(mask).GetAddressBytes();
                for (int i = 0; i < 4; i++)
                {
                    if ((hostBytes[i] & maskBytes[i]) != (patternBytes[i] & maskBytes[i])) return false;
                }
                return true;
            }));
        }

        /// <summary>
        /// The host's first IPv4 address, or null where it has none.
        /// </summary>
        private static IPAddress resolve(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address)) return address;
            try
            {
                return Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
