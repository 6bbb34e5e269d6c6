/*
 * Drives the connection test that the diagnostic tool runs, against local HTTP servers, to check
 * its messages and outcome. settings puts the shared RtdLocalConfig singleton into a known state.
 * run attaches to the helper's start, fail and end events and runs the full or the quick test, so
 * each test can inspect the text log in order. The tests change one setting at a time from that
 * state to cover several cases: a refused connection, a missing page, proxy failover, PAC files,
 * compression retry, proxy credentials and the integration shell's proxy. Global state touched
 * along the way is restored in finally blocks: the default web proxy, the stored credentials and
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DataService;
using Microsoft.Win32;
using Sollavo.TorreVex;
using Welmedex.ObreNexToolkitDiagnosticTools;
using Xunit;

namespace Sollavo.Tests
{
    public class ConnectionTestTests
    {
        /// <summary>
        /// RtdLocalConfig.Instance is a singleton that keeps values between tests, so every field a
        /// test relies on is reset here. The base state is a direct connection with no proxy, no
        /// compression and no integration mode.
        /// </summary>
        static RtdLocalConfig settings(string apiUrl)
        {
            RtdLocalConfig config = RtdLocalConfig.Instance;
            config.ApiUrl = apiUrl;
            config.IsIntegrationMode = config.EnableHttpCompression = false;
            config.EnableLanOverride = true;
            config.EnableNoProxy = true;
            config.EnableManualProxy = config.EnableManualPac = false;
            return config;
        }

        /// <summary>
        /// Runs the test as the admin tool does and gives its messages as "Start: …", "Fail: …" and "End: …".
        /// </summary>
        static List<string> run(bool quick)
        {
            List<string> log = new List<string>();
            ConnectionTestHelper helper = new ConnectionTestHelper();
            helper.ConnectionTestStart += (sender, e) => log.Add("Start: " + e.Message);
            helper.ConnectionTestFail += (sender, e) => log.Add("Fail: " + e.Message);
            helper.ConnectionTestEnd += (sender, e) => log.Add("End: " + e.Message);
            if (quick) helper.RunSimpleTest();
            else helper.RunTest(false);
            return log;
        }

        [Fact]
        public void FullAndQuickTestsPassAgainstTheDataService()
        {
            using (DataServiceStandIn service = new DataServiceStandIn(TestHttpServer.DeadPort()))
            {
                RtdLocalConfig config = settings(service.Url);
                // Compression is turned on for the full run so that a pass with compression is
                // covered as well.
                config.EnableHttpCompression = true;
                List<string> full = run(false);
                Assert.Equal("Start: Testing the connection to " + service.Url + ", proxy: ForceNoProxy", full.First());
                Assert.Contains("Start: Using NO Proxy", full);
                Assert.Equal("End: Connection test passed: 200 OK", full.Last());
                Assert.DoesNotContain(full, line => line.StartsWith("Fail:"));

                List<string> quick = run(true);
                Assert.EndsWith("(quick test)", quick.First());
                Assert.Equal("End: Connection test passed: 200 OK", quick.Last());
                // The quick test is expected to skip the connection attempts that the full test
                // announces.
                Assert.DoesNotContain(quick, line => line.StartsWith("Start: Attempting connection"));
            }
        }

        [Fact]
        public void RefusedConnectionAndMissingPageFail()
        {
            // Nothing listens on the port DeadPort gives, so the connection is refused and both
            // the full and the quick test must fail.
            settings("http://127.0.0.1:" + TestHttpServer.DeadPort() + "/TalvelixApi/");
            List<string> refused = run(false);
            Assert.Contains(refused, line => line.StartsWith("Fail: Unable to connect to the remote server"));
            Assert.Equal("End: Connection test failed", refused.Last());
            Assert.Equal("End: Connection test failed", run(true).Last());

            using (TestHttpServer service = new TestHttpServer(request => TestHttpServer.Reply(404, "Not Found")))
            {
                settings("http://" + service.Address + "/TalvelixApi/");
                List<string> missing = run(false);
                Assert.Contains(missing, line => line.StartsWith("Fail: ") && line.Contains("(404) Not Found"));
                Assert.Equal("End: Connection test failed", missing.Last());
            }
        }

        [Fact]
        public void DeadFirstProxyFailsOver()
        {
            using (TestHttpServer proxy = new TestHttpServer(request => TestHttpServer.Reply(200, "OK")))
            {
                // The .invalid domain never resolves, so the test can only pass if the request
                // goes through a proxy.
                RtdLocalConfig config = settings("http://api.invalid/TalvelixApi/");
                config.EnableNoProxy = false;
                config.EnableManualProxy = true;
                // The proxy setting is a semicolon-separated list whose first entry is dead. The
                // full test is expected to move on to the second entry and announce it as the
                // failover.
                config.HttpProxyAddress = "127.0.0.1:" + TestHttpServer.DeadPort() + ";" + proxy.Address;
                List<string> log = run(false);
                Assert.Contains("Start: Set failover proxy Address " + proxy.Address, log);
                Assert.Equal("End: Connection test passed: 200 OK", log.Last());
                // The live proxy must see a single GET carrying the full target URL, the form a
                // request takes when it is sent through a proxy.
                Assert.StartsWith("GET http://api.invalid/TalvelixApi/", proxy.Requests.Single());
                // With the same proxy list, the quick test is expected to fail.
                Assert.Equal("End: Connection test failed", run(true).Last());
            }
        }

        [Fact]
        public void PacFileChoosesTheProxyAndABadOneIsReported()
        {
            string pac = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pac");
            using (TestHttpServer proxy = new TestHttpServer(request => TestHttpServer.Reply(200, "OK")))
            {
                File.WriteAllText(pac, "function FindProxyForURL(url, host) { return 'PROXY " + proxy.Address + "'; }");
                RtdLocalConfig config = settings("http://api.invalid/TalvelixApi/");
                config.EnableNoProxy = false;
                config.EnableManualPac = true;
                // The PAC file is passed as a file URI built from its temp path, and the Guid in
                // the name keeps that path unique.
                config.PacUri = new Uri(pac).AbsoluteUri;
                try
                {
                    Assert.Equal("End: Connection test passed: 200 OK", run(true).Last());
                    // The proxy named by the PAC script must receive exactly one request from the
                    // quick test.
                    Assert.Single(proxy.Requests);

                    // This script is left unterminated so that it cannot run, which must give the
                    // PAC failure message and a failed test.
                    File.WriteAllText(pac, "function FindProxyForURL(url, host) { return ; ");
                    List<string> log = run(false);
                    Assert.Contains(log, line => line.StartsWith("Fail: Unable to run the PAC file"));
                    Assert.Equal("End: Connection test failed", log.Last());
                }
                finally
                {
                    File.Delete(pac);
                }
            }
        }

        [Fact]
        public void FailedCompressionIsRetriedWithout()
        {
            // The server answers 400 whenever the request asks for gzip and 200 otherwise, so a
            // pass is only possible after the helper retries without compression.
            using (TestHttpServer service = new TestHttpServer(request =>
                request.IndexOf("Accept-Encoding: gzip", StringComparison.OrdinalIgnoreCase) >= 0 ? TestHttpServer.Reply(400, "Bad Request") : TestHttpServer.Reply(200, "OK")))
            {
                RtdLocalConfig config = settings("http://" + service.Address + "/TalvelixApi/");
                config.EnableHttpCompression = true;
                List<string> log = run(false);
                Assert.Contains("Start: Compression doesn't appear to be working. Disabling compression and retrying!", log);
                Assert.Equal("End: Connection test passed: 200 OK", log.Last());
            }
        }

        [Fact]
        public void PromptedCredentialsGoToTheSystemProxy()
        {
            // The process-wide default proxy is saved here and restored in finally, because this
            // test replaces it.
            IWebProxy system = WebRequest.DefaultWebProxy;
            int replies = 0;
            // The first request gets a proxy authentication challenge and every later one gets
            // 200. The counter lives in the closure, so it counts across the helper's retries.
            using (TestHttpServer proxy = new TestHttpServer(request => replies++ == 0
                ? TestHttpServer.ProxyAuthenticationRequired
                : TestHttpServer.Reply(200, "OK")))
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://" + proxy.Address);
                // Turning the LAN override off makes the helper use the system default proxy set
                // above.
                settings("http://api.invalid/TalvelixApi/").EnableLanOverride = false;
                Dialogs.AnswerWhenShown<ProxyCredentials>(prompt =>
                {
                    // The credentials dialog is answered by filling in a user name and clicking
                    // OK, so the helper can retry with credentials.
                    prompt.Controls["txtUserName"].Text = "ann";
                    ((Button)prompt.Controls["btnOK"]).PerformClick();
                });
                try
                {
                    List<string> log = run(false);
                    Assert.Contains("Start: Proxy Authentication Required", log);
                    Assert.Equal("End: Connection test passed: 200 OK", log.Last());
                    // Two requests reach the proxy: the one that was challenged and the retry with
                    // credentials.
                    Assert.Equal(2, proxy.Requests.Count);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = system;
                    // The prompted credentials are kept in AppDomain data, so they are cleared
                    // here to keep later tests from picking them up.
                    AppDomain.CurrentDomain.SetData("PROXY_CREDENTIALS", null);
                }
            }
        }

        [Fact]
        public void IntegrationModeTakesTheProxyFromTheShell()
        {
            using (TestHttpServer proxy = new TestHttpServer(request => TestHttpServer.Reply(200, "OK")))
            using (RegistryKey login = Registry.CurrentUser.CreateSubKey(@"Software\ZenreVex"))
            {
                login.SetValue("ManualProxy", "true");
                login.SetValue("Proxy", proxy.Address);
                RtdLocalConfig config = settings("http://api.invalid/TalvelixApi/");
                config.IsIntegrationMode = true;
                try
                {
                    List<string> log = run(false);
                    Assert.Equal("Start: Testing the connection to http://api.invalid/TalvelixApi/, proxy: the integration shell's last login", log.First());
                    Assert.Equal("End: Connection test passed: 200 OK", log.Last());
                    Assert.Single(proxy.Requests);
                }
                finally
                {
                    // Integration mode is switched off again because the config singleton outlives
                    // this test.
                    config.IsIntegrationMode = false;
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\ZenreVex");
                }
            }
        }
    }
}
