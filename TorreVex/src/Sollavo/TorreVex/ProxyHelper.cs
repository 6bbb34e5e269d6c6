/*
 * Chooses an outbound proxy for web service calls, then retries a connection action supplied by
 * the caller until it passes or fails for good. SetupProxy picks the proxy source by mode. In
 * integration mode it reads the last known login details, and otherwise it reads the local
 * config's LAN override flags. Either path may split a semicolon-separated address string into
 * failover candidates and build a WebProxy from the first one. InitialiseConnection then runs the
 * action in a loop and reads the failure messages to decide what to do next: turn off compression,
 * move to the next address, prompt for credentials, or stop. Credentials from a prompt or from
 * login details are cached in the AppDomain data, so proxies built later can reuse them.
 */
using NSpring.Logging;
using Sollavo.Util.Web.AutoProxy;
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Sollavo.TorreVex
{
    public class ProxyHelper : IProxyHelper
    {
        /// <summary>
        /// InitialiseConnection loops while the state ranks below Pass, so the declaration order
        /// matters. Start, Prompt and FailOver keep the loop running, and Pass, Failed and
        /// Cancelled end it.
        /// </summary>
        public enum ApiWebServiceInitState
        {
            Start = 1,
            Prompt,
            FailOver,
            Pass,
            Failed,
            Cancelled
        }

        /// <summary>
        /// CurrentProxyType returns one of these values; under Default the setup methods leave
        /// Proxy as it already is.
        /// </summary>
        public enum ApiWebServiceProxyType
        {
            Default = 1,
            ForceNoProxy,
            ManualHttpProxy,
            ManualPacFile
        }

        public event LogMessageEventHandler LogMessage;
        public event LogErrorEventHandler LogError;

        public delegate void LogMessageEventHandler(Level logLevel, string message);
        public delegate void LogErrorEventHandler(Exception ex);
        /// <summary>
        /// InitialiseConnection calls this with its data argument, and a return without an
        /// exception counts as a successful connection.
        /// </summary>
        public delegate void InitialisationAction(object data);

        // webservice initialisation status.
        private ApiWebServiceInitState m_currentState = ApiWebServiceInitState.Start;
        /// <summary>
        /// setCredentials stores its CredentialCache in the current AppDomain's data under this
        /// key, and getStoredCredentials reads it back from there.
        /// </summary>
        private static string PROXY_CREDENTIALS = "PROXY_CREDENTIALS";

        /// <summary>
        /// One address string may hold several proxy URIs separated by this character, and each
        /// piece becomes a failover candidate.
        /// </summary>
        private const char URI_SEP_CHAR = ';';
        /// <summary>
        /// Null means there is no explicit proxy; ProxyAddress and setCredentials then fall back to
        /// the system default proxy.
        /// </summary>
        private IWebProxy m_proxy;
        /// <summary>
        /// Filled either by the credentials prompt or by the login details, and passed to
        /// setCredentials after a successful prompt.
        /// </summary>
        private string m_proxyUser;
        private string m_proxyPassword;
        private string m_proxyDomain;
        private InitialisationAction m_initAction;
        
        private RtdLocalConfig m_rtdLocalConfig;
        /// <summary>
        /// Set only when an address string is split; SetupProxy does not clear it. While it is
        /// null, a failover-class error fails at once because there is no candidate to step to.
        /// </summary>
        private string[] m_addresses;
        /// <summary>
        /// Index into m_addresses. SetupProxy resets it, so each setup starts from the first address.
        /// </summary>
        private int m_addressPosition;
        /// <summary>
        /// Created lazily, and only in integration mode.
        /// </summary>
        private Caldera.ShellHandler.RtdLoginFactory m_loginFactory;
        /// <summary>
        /// Filled by setUpGARRALINCalderaProxy; CurrentProxyType dereferences it in integration
        /// mode.
        /// </summary>
        private Caldera.ShellHandler.ILoginDetails m_loginDetails;


        /// <summary>
        /// Uses the given config instead of the shared singleton.
        /// </summary>
        public ProxyHelper(InitialisationAction initAction, RtdLocalConfig instance)
        {
            m_rtdLocalConfig = instance;
            m_initAction = initAction;
        }

        /// <summary>
        /// Calls init first, which replaces the singleton whenever the file exists. When the file
        /// is missing, Instance builds a config with default values.
        /// </summary>
        public ProxyHelper(InitialisationAction initAction)
        {
            RtdLocalConfig.init();
            m_rtdLocalConfig = RtdLocalConfig.Instance;
            m_initAction = initAction;
        }

        #region Properties
        /// <summary>
        /// Returns null outside integration mode, so only the integration path may use it.
        /// </summary>
        private Caldera.ShellHandler.RtdLoginFactory LoginFactory
        {
          get 
          {
            if ( (m_loginFactory == null) && (m_rtdLocalConfig.IsIntegrationMode)) {
              m_loginFactory = new Caldera.ShellHandler.RtdLoginFactory();
            }
            return m_loginFactory;
          }
        }


        public IWebProxy Proxy
        {
            get
            {
                return m_proxy;
            }
            set
            {
                m_proxy = value;
            }
        }

        /// <summary>
        /// Returns the address of the explicit WebProxy, or of the system default proxy when Proxy
        /// is null. Any other IWebProxy type, or a WebProxy without an address, gives an empty
        /// string.
        /// </summary>
        public string ProxyAddress
        {
            get
            {
                WebProxy webProxy = null;

                if (Proxy is null) // if we don't have any proxy, get the default
                    webProxy = GetDefaultWebProxy;
                else if (Proxy is WebProxy) // if we have a proxy, and its a WebProxy
                    webProxy = (WebProxy)Proxy;

                if ((webProxy is WebProxy) && (webProxy.Address is Uri)) // if we have a webproxy and its not null - return the Uri
                {
                    return webProxy.Address.OriginalString;
                }
                return string.Empty; // return empty string if null
            }
        }

        /// <summary>
        /// Returns the process-wide proxy selection, cast to WebProxy.
        /// </summary>
        public WebProxy GetDefaultWebProxy
        {
            get
            {
                return (WebProxy)GlobalProxySelection.Select;
            }
        }

        /// <summary>
        /// Integration mode reads m_loginDetails, so setUpGARRALINCalderaProxy must have filled it
        /// first. Otherwise the priority is no proxy, then manual proxy, then PAC file, and all
        /// three apply only when LAN override is on.
        /// </summary>
        public ApiWebServiceProxyType CurrentProxyType
        {
            get
            {
                var result = ApiWebServiceProxyType.Default;
                if (m_rtdLocalConfig.IsIntegrationMode) {
                  // A null DoNotUseProxyEnabled counts as false here.
                  if (m_loginDetails.DoNotUseProxyEnabled.HasValue && m_loginDetails.DoNotUseProxyEnabled.Value)
                  {
                    result = ApiWebServiceProxyType.ForceNoProxy;
                  }
                  else if (m_loginDetails.ManualProxyEnabled.HasValue)
                  {
                    // A manual proxy is chosen only when the flag is present and true. Integration
                    // mode never yields ManualPacFile.
                    if (m_loginDetails.ManualProxyEnabled.Value)
                    {
                      result = ApiWebServiceProxyType.ManualHttpProxy;
                    }
                  }
                }
                else {
                  // Earlier checks win. Example: with override on, no-proxy off, and both manual
                  // proxy and PAC on, the result is ManualHttpProxy. Because EnableNoProxy
                  // defaults to true, turning on the override alone gives ForceNoProxy.
                  if (m_rtdLocalConfig.EnableLanOverride) {
                    if (m_rtdLocalConfig.EnableNoProxy) {
                      result = ApiWebServiceProxyType.ForceNoProxy;
                    }
                    else if (m_rtdLocalConfig.EnableManualProxy) {
                      result = ApiWebServiceProxyType.ManualHttpProxy;
                    }
                    else if (m_rtdLocalConfig.EnableManualPac) {
                      result = ApiWebServiceProxyType.ManualPacFile;
                    }
                  }
                }
                return result;
            }
        }

        public string ProxyUser
        {
            get { return m_proxyUser; }
        }

        public string ProxyDomain
        {
            get { return m_proxyDomain; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Standalone setup. Default keeps the current Proxy and ForceNoProxy clears it. The two
        /// manual kinds resolve an address string, either straight from the config or from a PAC
        /// lookup for ApiUrl.
        /// </summary>
        private void setUpMsfProxy()
        {
            var currentType = CurrentProxyType;
            switch (currentType)
            {
                case ApiWebServiceProxyType.Default:
                    OnLogMessage(Level.Info, "Using Proxy & credentials from IE");
                    break;
                case ApiWebServiceProxyType.ForceNoProxy:
                    Proxy = null;
                    OnLogMessage(Level.Info, "Using NO Proxy");
                    break;
                case ApiWebServiceProxyType.ManualHttpProxy:
                case ApiWebServiceProxyType.ManualPacFile:
                    string address = string.Empty;
                    if (currentType == ApiWebServiceProxyType.ManualHttpProxy)
                    {
                        OnLogMessage(Level.Info, "Checking Manual Proxy setting");
                        if (!string.IsNullOrEmpty(m_rtdLocalConfig.HttpProxyAddress))
                        {
                            address = m_rtdLocalConfig.HttpProxyAddress;
                            OnLogMessage(Level.Info, string.Format("Using Manual Proxy: {0}", address));
                        }
                        else
                        {
                            OnLogMessage(Level.Warning, "No manual HttpProxyAddress set in RTD config file.");
                        }
                    }
                    else
                    {
                        try
                        {
                            OnLogMessage(Level.Info, "Checking Proxy from PAC file");
                            if (!string.IsNullOrEmpty(m_rtdLocalConfig.PacUri))
                            {
                                OnLogMessage(Level.Info, string.Format("Pac Uri: {0}", m_rtdLocalConfig.PacUri));

                                // The PAC result may contain several semicolon-separated URIs, and
                                // each one becomes a failover candidate.
                                address = AutoProxy.GetProxyForUrlUsingPac(m_rtdLocalConfig.ApiUrl, m_rtdLocalConfig.PacUri);
                                OnLogMessage(Level.Info, string.Format("Uri(s) returned from Pac file: {0}", address));
                            }
                            else
                            {
                                OnLogMessage(Level.Warning, "No manual PacUri set in RTD config file.");
                            }
                        }
                        catch (AutoProxyException ae)
                        {
                            OnLogMessage(Level.Warning, "Error retrieving Uri from Pac file. See details below");
                            OnLogError(ae);
                        }
                    }

                    // if we have an address then create a WebProxy object with its address.
                    if (!string.IsNullOrEmpty(address))
                    {
                        m_addresses = address.Split(URI_SEP_CHAR);

                        OnLogMessage(Level.Info, string.Format("Set proxy Address {0}", m_addresses[m_addressPosition]));
                        Proxy = new WebProxy(m_addresses[m_addressPosition]);

                        // Uses the credentials cached by an earlier setCredentials call if there
                        // are any, otherwise the user's default credentials.
                        getStoredCredentials();
                    }
                    else
                    {
                        Proxy = GetDefaultWebProxy;
                        OnLogMessage(Level.Info, "No proxy address found, using default web proxy");
                    }
                    break;
            }
        }

        /// <summary>
        /// Integration setup. It must load the login details first, because CurrentProxyType reads
        /// them. It then follows the same steps as the manual branch of setUpMsfProxy, but takes
        /// the address from the login's proxy string.
        /// </summary>
        private void setUpGARRALINCalderaProxy()
        {
            m_loginDetails = LoginFactory.LastKnownLoginDetails;
            var currentType = CurrentProxyType;
            switch (currentType)
            {
                case ApiWebServiceProxyType.Default:
                    OnLogMessage(Level.Info, "Using Proxy & credentials from IE");
                    break;
                case ApiWebServiceProxyType.ForceNoProxy:
                    Proxy = null;
                    OnLogMessage(Level.Info, "Using NO Proxy");
                    break;
                case ApiWebServiceProxyType.ManualHttpProxy:
                    string address = string.Empty;
                    OnLogMessage(Level.Info, "Checking Manual Proxy setting");
                    if (!string.IsNullOrEmpty(m_loginDetails.Proxy)) {
                      address = m_loginDetails.Proxy;
                      OnLogMessage(Level.Info, string.Format("Using Manual Proxy: {0}", address));
                    }
                    else {
                      OnLogMessage(Level.Warning, "No manual Proxy Address set configuration.");
                    }

                    // if we have an address then create a WebProxy object with its address.
                    if (!string.IsNullOrEmpty(address)) {
                      m_addresses = address.Split(URI_SEP_CHAR);

                      OnLogMessage(Level.Info, string.Format("Set proxy Address {0}", m_addresses[m_addressPosition]));
                      Proxy = new WebProxy(m_addresses[m_addressPosition]);

                      getStoredCredentials();
                    }
                    else {
                      Proxy = GetDefaultWebProxy;
                      OnLogMessage(Level.Info, "No proxy address found, using default web proxy");
                    }
                    break;
            }
            // A user name from the login is applied whatever proxy type was chosen. It goes to
            // Proxy, or to the default proxy when Proxy is null.
            if (!string.IsNullOrEmpty(m_loginDetails.ProxyUserName)) {
              m_proxyDomain = m_loginDetails.ProxyDomain;
              m_proxyUser = m_loginDetails.ProxyUserName;
              m_proxyPassword = m_loginDetails.ProxyPassword;
              setCredentials(m_proxyUser, m_proxyPassword, m_proxyDomain);
            }
        }
        /// <summary>
        /// Dispatches by mode, so only one of the two setup methods runs.
        /// </summary>
        public void SetupProxy()
        {
          m_addressPosition = 0;
          if (m_rtdLocalConfig.IsIntegrationMode) {
            setUpGARRALINCalderaProxy();
            return;
          }
          setUpMsfProxy();
        }

        /// <summary>
        /// Each failure is reduced to a single message string that covers the exception and all its
        /// inner exceptions. An empty or bad response while compression is on turns compression off
        /// and retries. Non-web exceptions and the listed server or connect errors move to the next
        /// address, then to the default proxy, and then throw. A proxy authentication error prompts
        /// for credentials. Any other error sets Failed and returns without throwing.
        /// </summary>
        public void InitialiseConnection(object data)
        {
            OnLogMessage(Level.Info, "Initialising proxy connection");

            // Resetting the state lets the same helper be initialised again after an earlier Pass
            // or Failed.
            m_currentState = ApiWebServiceInitState.Start;

            // setup the proxy address
            SetupProxy();

            // try to invoke the talvelix api, using the specified proxy, until we get a definitive
            // pass or fail.
            while (m_currentState < ApiWebServiceInitState.Pass)
            {
                // Pass, Failed and Cancelled all rank above FailOver, so a cancelled prompt also
                // ends the method without an exception.
                OnLogMessage(Level.Info, "Attempting connection to TalvelixApi");
                try
                {
                    if (m_currentState != ApiWebServiceInitState.Cancelled)
                    {
                        // invoke the web service, and check whether it has successfully connected.
                        m_initAction(data);

                        // success, if we got this far.
                        m_currentState = ApiWebServiceInitState.Pass;
                        OnLogMessage(Level.Info, "Proxy initialised successfully");
                    }
                    else
                    {
                        // All web service methods throw the same type of exception that the user cancel has caused.
                        throw new ProxyConnectionException("Proxy authentication required. User has cancelled this request!");
                    }
                }
                catch (Exception ex)
                {
                    // check for proxy authentication problem.
                    OnLogMessage(Level.Info, String.Format("Proxy fail: {0}", m_currentState));
                    // Joining the whole chain lets text that appears only in an inner exception
                    // still match the checks below.
                    string message = getConcatenatedExceptionMessage(ex);

                    // retry WebService request if there is a compression problem. i.e. Response received with no content.
                    if (message.Contains("Client found response content type of '', but expected 'text/xml'.\r\nThe request failed with an empty response.") ||
                        message.Contains("Bad Request") ||
                        message.Contains("Value cannot be null.\r\nParameter name: stream"))
                    {
                        // This changes the config object in memory only, and at most once. When
                        // compression is already off, the same error goes on to the failover
                        // checks.
                        if (m_rtdLocalConfig.EnableHttpCompression)
                        {
                            OnLogMessage(Level.Info, "Compression doesn't appear to be working. Disabling compression and retrying!");
                            m_rtdLocalConfig.EnableHttpCompression = false;

                            continue; // retry while loop
                        }
                    }

                    // fail over for non-network exceptions or known server errors
                    if (!(ex is System.Net.WebException || ex.GetType().ToString().Contains("ApiConnectionException")) ||
                        message.Contains("Web Service method name is not valid") ||
                        message.Contains("Not Found") ||
                        message.Contains("Internal Server Error") ||
                        message.Contains("Bad Gateway") ||
                        message.Contains("Server Unavailable") ||
                        message.Contains("Gateway Timeout") ||
                        message.Contains("The request failed with HTTP status 403: Forbidden") ||
                        message.Contains("Unable to connect to the remote server"))
                    {
                        // log exception
                        OnLogError(ex);

                        // if we still have addresses, availble to try, increment to the next (and check we're not at the end).
                        if (m_addresses != null && m_addressPosition < m_addresses.Length)
                        {
                            // Example with two candidates: the first failure moves to index 1 and
                            // builds a proxy for it. The second moves to index 2, which equals the
                            // length, and switches to the default proxy. A third failure finds the
                            // index no longer below the length and throws.
                            OnLogMessage(Level.Info, string.Format("Proxy failed for Address {0}", m_addresses[m_addressPosition]));
                            // increment
                            m_addressPosition++;
                            // if we're at the last address (we're incrementing at the end, so the postion position will equal the length)
                            if (m_addressPosition == m_addresses.Length)
                            {
                                Proxy = GetDefaultWebProxy;
                                OnLogMessage(Level.Info, "All failover proxies have been tried, using default web proxy");
                            }
                            else
                            {
                                // next address, create new WebProxy.
                                OnLogMessage(Level.Info, string.Format("Set failover proxy Address {0}", m_addresses[m_addressPosition]));
                                Proxy = new WebProxy(m_addresses[m_addressPosition]);
                                // Each new WebProxy starts without credentials, so they are
                                // attached again here.
                                getStoredCredentials();
                            }
                            // go again with this...
                            m_currentState = ApiWebServiceInitState.FailOver;
                        }
                        else
                        {
                            // Wrapping the original exception gives callers one exception type for
                            // a final failure.
                            m_currentState = ApiWebServiceInitState.Failed;
                            throw new ProxyConnectionException(ex);
                        }
                    }
                    else if (message.Contains("Proxy Authentication Required") || message.Contains("The ISA Server denied the specified Uniform Resource Locator (URL)"))
                    {
                        // we don't need to do any prompting if the user doesn't want to use a proxy.
                        if (CurrentProxyType != ApiWebServiceProxyType.ForceNoProxy)
                        {
                            // Under ForceNoProxy no prompt is shown, and the state becomes Failed
                            // instead.
                            OnLogMessage(Level.Warning, "Proxy Authentication Required");

                            // prompt the user for a username, password and domain
                            m_currentState = ApiWebServiceInitState.Prompt;
                            
                            // On OK, the captured credentials are attached to the current proxy
                            // and the loop retries in state Prompt. On cancel, the state becomes
                            // Cancelled, which ends the loop.
                            if (setProxyPromptDetails())
                            {
                              setCredentials(m_proxyUser, m_proxyPassword, m_proxyDomain);
                            }
                            else
                            {
                                OnLogMessage(Level.Warning, "Proxy Authentication cancelled");
                                m_currentState = ApiWebServiceInitState.Cancelled;
                            }
                            continue;
                        }
                        m_currentState = ApiWebServiceInitState.Failed;
                    }
                    else
                        m_currentState = ApiWebServiceInitState.Failed;
                }
            }
        }

        /// <summary>
        /// Walks from the outer exception to the innermost one, joining non-empty messages with
        /// single spaces; a null input gives an empty string. Example: an outer "A" with an inner
        /// "B" gives "A B".
        /// </summary>
        private string getConcatenatedExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            if (ex != null)
            {
                while (ex != null)
                {
                    if (!string.IsNullOrEmpty(ex.Message))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        sb.Append(ex.Message);
                    }

                    ex = ex.InnerException;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows a modal dialog owned by the active form and copies its three values on OK. On
        /// cancel it clears all three to null. The dialog is disposed before the method returns.
        /// </summary>
        private bool setProxyPromptDetails()
        {
            string message;
            bool result = false;
            ProxyCredentials pc = new ProxyCredentials(Form.ActiveForm, this);
            if (pc.ShowDialog() == DialogResult.OK)
            {
                m_proxyUser = pc.UserName;
                m_proxyPassword = pc.Password;
                m_proxyDomain = pc.Domain;
                message = string.Format("Captured prompted credentials: {0}, User:{1}, Domain:{2}", ProxyAddress, m_proxyUser, m_proxyDomain);
                result = true;
            }
            else
            {
                m_proxyDomain = m_proxyUser = m_proxyPassword = null;
                message = "Dialog for prompted credentials was cancelled";
            }
            pc.Dispose();
            OnLogMessage(Level.Info, message);
            return result;
        }

        /// <summary>
        /// Sets Proxy.Credentials directly, so Proxy must not be null. Every caller runs it right
        /// after assigning a new WebProxy.
        /// </summary>
        private void getStoredCredentials()
        {
            OnLogMessage(Level.Info, "Checking if we have stored credentials");
            AppDomain domain = AppDomain.CurrentDomain;
            if (domain.GetData(PROXY_CREDENTIALS) != null)
            {
                try
                {
                    OnLogMessage(Level.Info, "Setting previously stored credentials");
                    CredentialCache cc = domain.GetData(PROXY_CREDENTIALS) as CredentialCache;
                    Proxy.Credentials = cc;
                }
                catch
                {
                    // A failure here is only logged, and the proxy keeps the credentials it had.
                    OnLogMessage(Level.Warning, "Unable to retreive stored proxy credentials");
                }
            }
            else
            {
                Proxy.Credentials = CredentialCache.DefaultCredentials;
                OnLogMessage(Level.Info, "Using the users default credentials");
            }
        }

        /// <summary>
        /// Credentials are registered for the current ProxyAddress only, on Proxy or, while it is
        /// null, on the system default proxy that ProxyAddress falls back to. With an empty user
        /// name, the default credentials are used and nothing is stored.
        /// </summary>
        private void setCredentials(string userName, string password, string domain)
        {
            OnLogMessage(Level.Info, "Attempting to set the credentials");
            CredentialCache cc = new CredentialCache();
            Uri uri;
            // TryCreate leaves uri null when ProxyAddress is empty or not absolute, which leads to
            // the warning branch and sets no credentials.
            Uri.TryCreate(ProxyAddress, UriKind.Absolute, out uri);
            if (uri is Uri)
            {
                if (!string.IsNullOrEmpty(userName))
                {
                    NetworkCredential nc = new NetworkCredential(userName, password);
                    // The same credential is registered under Digest, Basic and an empty scheme,
                    // and a domain-qualified copy under NTLM. Lookups by uri and scheme then find
                    // a match for each of these schemes.
                    cc.Add(uri, "Digest", nc);
                    cc.Add(uri, "Basic", nc);
                    cc.Add(uri, "", nc);

                    NetworkCredential ntlmnc = new NetworkCredential(userName, password, domain);
                    cc.Add(uri, "NTLM", ntlmnc);

                    (Proxy ?? GetDefaultWebProxy).Credentials = cc;

                    // try to store them for the life of the application context
                    // we don't really mind if it fails.
                    try
                    {
                        // getStoredCredentials reads this cache, so proxies built later from the
                        // address list pick it up.
                        AppDomain.CurrentDomain.SetData(PROXY_CREDENTIALS, cc);
                    }
                    catch
                    {
                        OnLogMessage(Level.Warning, "Unable to store proxy credentials");
                    }

                    OnLogMessage(Level.Info, string.Format("Set credentials: {0}, User:{1}, Domain:{2}", uri.OriginalString, m_proxyUser, m_proxyDomain));
                }
                else
                {
                    OnLogMessage(Level.Warning, "Setting the default credentials as user name is empty");
                    (Proxy ?? GetDefaultWebProxy).Credentials = CredentialCache.DefaultCredentials;
                }
            }
            else
            {
                OnLogMessage(Level.Warning, "Cannot set credentials as proxy uri is null");
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Does nothing when no handler is attached, so callers are not required to subscribe.
        /// </summary>
        protected virtual void OnLogError(Exception ex)
        {
            if (LogError != null)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached, so callers are not required to subscribe.
        /// </summary>
        protected virtual void OnLogMessage(Level logLevel, string message)
        {
            if (LogMessage != null)
            {
                LogMessage(logLevel, message);
            }
        }

        #endregion
    }


}
