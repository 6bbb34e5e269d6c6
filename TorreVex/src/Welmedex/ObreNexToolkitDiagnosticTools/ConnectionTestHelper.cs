using System;
using System.IO;
using System.Net;
using Sollavo.TorreVex;
using Sollavo.TorreVex.DataModel;

namespace Welmedex.ObreNexToolkitDiagnosticTools
{
    public class ConnectionTestStartEventArgs : EventArgs
    {
        public ConnectionTestStartEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class ConnectionTestFailEventArgs : EventArgs
    {
        public ConnectionTestFailEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class ConnectionTestEndEventArgs : EventArgs
    {
        public ConnectionTestEndEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Tests the connection to the data service with the settings in memory (RtdLocalConfig.Instance
    /// and Preferences), sending one HTTP request to ApiUrl through the proxy that ProxyHelper
    /// chooses, and reports each step through its events.
    /// </summary>
    public class ConnectionTestHelper
    {
        public event EventHandler<ConnectionTestStartEventArgs> ConnectionTestStart;
        public event EventHandler<ConnectionTestFailEventArgs> ConnectionTestFail;
        public event EventHandler<ConnectionTestEndEventArgs> ConnectionTestEnd;

        /// <summary>
        /// The proxy is set up once and one request is sent, with no retries.
        /// </summary>
        public void RunSimpleTest()
        {
            RunTest(true);
        }

        /// <param name="simple">false runs ProxyHelper.InitialiseConnection, with its failover,
        /// credential prompt and retry without compression</param>
        public void RunTest(bool simple)
        {
            RtdLocalConfig config = RtdLocalConfig.Instance;
            ProxyHelper helper = null;
            string status = null;
            helper = new ProxyHelper(data => status = sendRequest(config, helper), config);
            helper.LogMessage += (level, message) => raise(ConnectionTestStart, new ConnectionTestStartEventArgs(message));
            helper.LogError += ex => raise(ConnectionTestFail, new ConnectionTestFailEventArgs(ex.Message));

            raise(ConnectionTestStart, new ConnectionTestStartEventArgs(string.Format("Testing the connection to {0}, proxy: {1}{2}", config.ApiUrl,
                config.IsIntegrationMode ? "the integration shell's last login" : helper.CurrentProxyType.ToString(), simple ? " (quick test)" : "")));
            try
            {
                if (simple)
                {
                    helper.SetupProxy();
                    status = sendRequest(config, helper);
                }
                else
                {
                    helper.InitialiseConnection(null);
                }
            }
            catch (Exception ex)
            {
                raise(ConnectionTestFail, new ConnectionTestFailEventArgs(ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message));
            }
            raise(ConnectionTestEnd, new ConnectionTestEndEventArgs(status != null ? "Connection test passed: " + status : "Connection test failed"));
        }

        /// <summary>
        /// Sends one request to ApiUrl through the helper's proxy and returns the response's status.
        /// </summary>
        private static string sendRequest(RtdLocalConfig config, ProxyHelper helper)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(config.ApiUrl);
            // A null Proxy means no proxy only where none is wanted; otherwise the default stays.
            if (helper.Proxy != null || helper.CurrentProxyType == ProxyHelper.ApiWebServiceProxyType.ForceNoProxy)
            {
                request.Proxy = helper.Proxy;
            }
            if (config.EnableHttpCompression)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            Preferences preferences = Preferences.getInstance();
            if (preferences != null && preferences.QueryTimeout > 0)
            {
                request.Timeout = preferences.QueryTimeout * 1000;
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                    return string.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription);
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                // Mono words a refused connection differently from .NET; ProxyHelper fails over on
                // .NET's words.
                throw new WebException("Unable to connect to the remote server", ex, ex.Status, null);
            }
        }

        private void raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
