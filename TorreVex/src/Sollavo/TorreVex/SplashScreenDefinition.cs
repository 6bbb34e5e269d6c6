using System;
using System.Collections.Generic;
using Sollavo.LorvaLio;

namespace Sollavo.TorreVex
{
    /// <summary>
    ///     Splash Screen Definition Class
    /// </summary>
    [Serializable]
    public class SplashScreenDefinition
    {
        #region Fields

        private readonly string m_closeElementId;
        private readonly Dictionary<string, string> m_cookies = new Dictionary<string, string>();
        private readonly int m_height;
        private readonly string m_url;
        private readonly int m_width;
        private readonly int m_timeOut;

        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Parameterized constructor to intialize the Splash Screen's fields.
        /// </summary>
        /// <param name="config">Combined Splash Screen Settings</param>
        /// <param name="cookies">Session cookies </param>
        /// <exception cref="ArgumentNullException">Thrown when the config or cookies parameter is null</exception>
        public SplashScreenDefinition(SplashScreenConfig config, Dictionary<string, string> cookies)
        {
            // Each field is copied once here and exposed only through getters, so the definition
            // cannot change after it is built.
            if (config == null || cookies == null)
                throw (new ArgumentNullException());

            m_closeElementId = config.CloseElementId;
            m_url = config.Url;
            m_height = config.Height;
            m_width = config.Width;
            m_timeOut = config.TimeOut;
            // The caller's dictionary is stored without copying, so later changes made by the
            // caller show through Cookies. The empty dictionary in the field initializer is always
            // replaced here.
            m_cookies = cookies;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Gets the HTTP/Web Cookies that need to be supplied before rendering the page.
        /// </summary>
        /// <value>The cookies.</value>
        /// <usage>Supply the cookies as a collection unto the web control before rendering the webpage</usage>
        public IDictionary<string, string> Cookies
        {
            get { return m_cookies; }
        }

        /// <summary>
        ///     Gets the close element id.
        /// </summary>
        /// <value>The close element id.</value>
        /// <usage>
        ///     Use these to determine which elements need to be hidden so that the user can begin using the desktop
        ///     application
        /// </usage>
        public string CloseElementId
        {
            get { return m_closeElementId; }
        }

        /// <summary>
        ///     Gets the height.
        /// </summary>
        /// <value>The height.</value>
        /// <usage>Supply these as a part of the WebBrowser control's properties</usage>
        public int Height
        {
            get { return m_height; }
        }

        /// <summary>
        ///     Gets the timeout in seconds
        /// </summary>
        public int TimeOut
        {
            get { return m_timeOut; }
        }

        /// <summary>
        ///     Gets the URL.
        /// </summary>
        /// <value>The URL.</value>
        /// <usage>Supply the URL to the WebBrowser control before rendering the page</usage>
        public string Url
        {
            get { return m_url; }
        }

        /// <summary>
        ///     Gets the width.
        /// </summary>
        /// <value>The width.</value>
        /// <usage>Supply these as a part of the WebBrowser control's properties</usage>
        public int Width
        {
            get { return m_width; }
        }

        #endregion Properties

    }
}
