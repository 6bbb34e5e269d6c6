/*
 * Checks how ProxyHelper picks a route to the data service: going straight, going through a manual
 * proxy list with fail-over, using a PAC file, using a login stored in the registry in integration
 * mode, retrying without compression, and prompting for credentials when a proxy asks for them.
 * Each test edits the shared RtdLocalConfig.Instance through config, which clears the route
 * switches first, and then calls run, whose action sends one real request through helper.Proxy to
 * local TestHttpServer instances. Their request logs show which route was taken.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Sollavo.TorreVex;
using Xunit;

namespace Sollavo.Tests
{
    public class ProxyHelperTests
    {
        /// <summary>
        /// The .invalid domain never resolves, so a request can reach its target only through a
        /// proxy, and the PAC script matches this domain.
        /// </summary>
        const string ApiUrl = "http://api.invalid/TalvelixApi";

        static RtdLocalConfig config(bool lanOverride = true)
        {
            RtdLocalConfig config = RtdLocalConfig.Instance;
            config.ApiUrl = ApiUrl;
            config.IsIntegrationMode = false;
            config.EnableHttpCompression = false;
            config.EnableLanOverride = lanOverride;
            // Clears all three route switches, because the shared instance keeps values from
            // earlier tests.
            config.EnableNoProxy = config.EnableManualProxy = config.EnableManualPac = false;
            return config;
        }

        /// <summary>
        /// Runs the helper with an action that sends one request through its proxy, as a caller does.
        /// </summary>
        static ProxyHelper run(RtdLocalConfig config)
        {
            // The lambda captures this variable, so it reads the proxy chosen when
            // InitialiseConnection calls the action, not a value fixed at construction.
            ProxyHelper helper = null;
            helper = new ProxyHelper(data =>
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(config.ApiUrl);
                request.Proxy = helper.Proxy;
                // Compression is asked for only when the setting is on, which lets the compression
                // test see a retry without it.
                if (config.EnableHttpCompression) request.AutomaticDecompression = DecompressionMethods.GZip;
                using (request.GetResponse()) { }
            }, config);
            helper.InitialiseConnection(null);
            return helper;
        }

        static string ok(string request)
        {
            return TestHttpServer.Reply(200, "OK", "ok");
        }

        [Fact]
        public void NoProxyGoesStraightToTheService()
        {
            using (TestHttpServer service = new TestHttpServer(ok))
            {
                RtdLocalConfig settings = config();
                settings.EnableNoProxy = true;
                settings.ApiUrl = "http://" + service.Address + "/TalvelixApi";
                ProxyHelper helper = run(settings);
                Assert.Equal(ProxyHelper.ApiWebServiceProxyType.ForceNoProxy, helper.CurrentProxyType);
                // The request line holds only the path, which shows the request went direct;
                // through a proxy the full URL appears, as in the other tests.
                Assert.StartsWith("GET /TalvelixApi HTTP/1.1", service.Requests.Single());
            }
        }

        [Fact]
        public void ManualListFailsOverToTheNextProxy()
        {
            using (TestHttpServer broken = new TestHttpServer(request => TestHttpServer.Reply(502, "Bad Gateway")))
            using (TestHttpServer proxy = new TestHttpServer(ok))
            {
                RtdLocalConfig settings = config();
                settings.EnableManualProxy = true;
                // Proxies are separated by semicolons and tried in order: the first answers 502,
                // so one request reaches it and the next proxy carries the call.
                settings.HttpProxyAddress = broken.Address + ";" + proxy.Address;
                ProxyHelper helper = run(settings);
                Assert.Single(broken.Requests);
                Assert.StartsWith("GET " + ApiUrl + " HTTP/1.1", proxy.Requests.Single());
                Assert.Equal("http://" + proxy.Address, helper.ProxyAddress.TrimEnd('/'));
            }
        }

        [Fact]
        public void LastFailingProxyEndsInAConnectionError()
        {
            using (TestHttpServer broken = new TestHttpServer(request => TestHttpServer.Reply(502, "Bad Gateway")))
            {
                RtdLocalConfig settings = config(false);
                // With LAN override off the type starts as Default, and an action that always
                // throws makes that route end in ProxyConnectionException.
                ProxyHelper helper = new ProxyHelper(data => { throw new WebException("The remote server returned an error: (404) Not Found."); }, settings);
                Assert.Equal(ProxyHelper.ApiWebServiceProxyType.Default, helper.CurrentProxyType);
                Assert.Throws<ProxyConnectionException>(() => helper.InitialiseConnection(null));

                settings.EnableLanOverride = settings.EnableManualProxy = true;
                settings.HttpProxyAddress = broken.Address + ";" + broken.Address;
                // When both listed proxies fail, the last failure ends in
                // ProxyConnectionException, and a second call to InitialiseConnection throws the
                // same way.
                helper = new ProxyHelper(data => { throw new WebException("The remote server returned an error: (502) Bad Gateway."); }, settings);
                Assert.Throws<ProxyConnectionException>(() => helper.InitialiseConnection(null));
                Assert.Throws<ProxyConnectionException>(() => helper.InitialiseConnection(null));
            }
        }

        [Fact]
        public void PacFileChoosesTheProxy()
        {
            string pac = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pac");
            using (TestHttpServer proxy = new TestHttpServer(ok))
            {
                // The script sends hosts under .invalid to the test proxy, so the request for
                // ApiUrl must arrive there.
                File.WriteAllText(pac, "function FindProxyForURL(url, host) {\n" +
                    "  if (isPlainHostName(host) || shExpMatch(host, '*.local')) return 'DIRECT';\n" +
                    "  if (dnsDomainIs(host, '.invalid')) return 'PROXY " + proxy.Address + "; DIRECT';\n" +
                    "  return 'DIRECT';\n}");
                try
                {
                    RtdLocalConfig settings = config();
                    settings.EnableManualPac = true;
                    settings.PacUri = new Uri(pac).AbsoluteUri;
                    run(settings);
                    Assert.StartsWith("GET " + ApiUrl, proxy.Requests.Single());
                    // intranet is a plain host name, so the script answers DIRECT, which the call
                    // returns as an empty string.
                    Assert.Equal("", Sollavo.Util.Web.AutoProxy.AutoProxy.GetProxyForUrlUsingPac("http://intranet/", settings.PacUri));
                }
                finally
                {
                    File.Delete(pac);
                }
            }
        }

        [Fact]
        public void BadPacFileIsAnAutoProxyException()
        {
            string pac = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pac");
            // Both a script that calls an undefined function and a path that does not exist are
            // expected to raise AutoProxyException.
            File.WriteAllText(pac, "function FindProxyForURL(url, host) { return undefinedHelper(host); }");
            try
            {
                Assert.Throws<Sollavo.Util.Web.AutoProxy.AutoProxyException>(() => Sollavo.Util.Web.AutoProxy.AutoProxy.GetProxyForUrlUsingPac(ApiUrl, new Uri(pac).AbsoluteUri));
                Assert.Throws<Sollavo.Util.Web.AutoProxy.AutoProxyException>(() => Sollavo.Util.Web.AutoProxy.AutoProxy.GetProxyForUrlUsingPac(ApiUrl, new Uri(pac + ".missing").AbsoluteUri));
            }
            finally
            {
                File.Delete(pac);
            }
        }

        [Fact]
        public void IntegrationModeTakesTheShellsLastLogin()
        {
            using (TestHttpServer proxy = new TestHttpServer(ok))
            using (RegistryKey login = Registry.CurrentUser.CreateSubKey(@"Software\ZenreVex"))
            {
                // In integration mode the proxy comes from these registry values rather than from
                // the settings file, even with LAN override off.
                login.SetValue("ManualProxy", "true");
                login.SetValue("Proxy", proxy.Address);
                login.SetValue("ProxyUserName", "shelluser");
                login.SetValue("ProxyDomain", "corp");
                try
                {
                    RtdLocalConfig settings = config(false);
                    settings.IsIntegrationMode = true;
                    ProxyHelper helper = run(settings);
                    Assert.Equal(ProxyHelper.ApiWebServiceProxyType.ManualHttpProxy, helper.CurrentProxyType);
                    Assert.Equal("shelluser", helper.ProxyUser);
                    Assert.StartsWith("GET " + ApiUrl, proxy.Requests.Single());
                }
                finally
                {
                    // Removes the key and turns integration mode off again, so later tests see
                    // neither.
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\ZenreVex");
                    RtdLocalConfig.Instance.IsIntegrationMode = false;
                }
            }
        }

        [Fact]
        public void FailedCompressionIsRetriedWithout()
        {
            using (TestHttpServer service = new TestHttpServer(request =>
                request.IndexOf("Accept-Encoding: gzip", StringComparison.OrdinalIgnoreCase) >= 0 ? TestHttpServer.Reply(400, "Bad Request") : TestHttpServer.Reply(200, "OK")))
            {
                RtdLocalConfig settings = config();
                settings.EnableNoProxy = true;
                settings.EnableHttpCompression = true;
                settings.ApiUrl = "http://" + service.Address + "/TalvelixApi";
                run(settings);
                // After the retry the shared compression setting is switched off, and exactly two
                // requests were made.
                Assert.False(settings.EnableHttpCompression);
                Assert.Equal(2, service.Requests.Count);
            }
        }

        [Fact]
        public void ProxyAuthenticationPromptsAndStopsWhenCancelled()
        {
            string asked = null;
            using (TestHttpServer proxy = new TestHttpServer(request => TestHttpServer.ProxyAuthenticationRequired))
            {
                // The prompt is cancelled on its own thread, and its caption is kept to show that
                // the prompt appeared.
                Dialogs.AnswerWhenShown<ProxyCredentials>(prompt =>
                {
                    asked = prompt.Text;
                    ((Button)prompt.Controls["btnCancel"]).PerformClick();
                });
                RtdLocalConfig settings = config();
                settings.EnableManualProxy = true;
                settings.HttpProxyAddress = proxy.Address;
                ProxyHelper helper = run(settings);
                Assert.Equal("Proxy Authentication Required", asked);
                // Cancelling leaves no proxy user set and stops after the first challenge, without
                // sending the request again.
                Assert.Null(helper.ProxyUser);
                Assert.Single(proxy.Requests);
            }
        }
    }
}
