namespace Sollavo.Util.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using System.Web;

    /// <summary>
    /// Customised version of <see cref=" AppThinServiceException">AppThinServiceException</see>
    /// class to handle friendly test for clients.
    /// </summary>
    [global::System.Serializable]
    public class ServiceException : Exception
    {
        /// <summary> string to prepend to the tagged exception message </summary>
        private const string START_TAG = @"<ServiceException>";

        /// <summary> string to  to append to the tagged exception message </summary>
        private const string END_TAG = "</ServiceException>";

        /// <summary> string to prepend to mark a client friendly message </summary>
        private const string IS_CLIENT_FRIENDLY_TAG = @"<isClientFriendly>";

        /// <summary> Supported line break representation for Html message</summary>
        protected const string LINE_BREAK_HTML = "<br />";

        /// <summary> Supported line break representation for Plain Text message</summary>
        protected const string LINE_BREAK_TEXT = "\n";

        /// <summary>
        /// Holds the tagged form: an optional client-friendly marker, then the text wrapped in the
        /// start and end tags. Message, ToString, IsClientFriendly and FriendlyMessage all read
        /// from this string, not from the base message.
        /// </summary>
        string m_message;

        public ServiceException()
            : base()
        {

        }

        /// <summary>
        /// Decoding first lets a tagged message that went through HTML encoding be recognised.
        /// Friendliness is then taken from the marker inside the text itself.
        /// </summary>
        public ServiceException(string message)
        {
            m_message = "";

            //sometimes the message has the friendly message tagged in it. 
            //therefore we need to replace it from the msg
            message = HttpUtility.HtmlDecode(message);
            if (isClientFriendly(message))
            {
                m_message += IS_CLIENT_FRIENDLY_TAG;
            }

            m_message += START_TAG + getMessage(message) + END_TAG;
        }

        /// <summary>
        /// Friendliness comes from the flag alone, and the text is not HTML-decoded here.
        /// </summary>
        public ServiceException(string message, bool isClientFriendly)
        {
            m_message = "";

            if (isClientFriendly)
            {
                m_message += IS_CLIENT_FRIENDLY_TAG;
            }

            m_message += START_TAG + getMessage(message) + END_TAG;
        }

        /// <summary>
        /// The base class receives the raw message, but the Message override still returns the
        /// tagged form.
        /// </summary>
        public ServiceException(string message, Exception innerException, bool isClientFriendly) :
            base(message, innerException)
        {
            m_message = "";

            if (isClientFriendly)
            {
                m_message += IS_CLIENT_FRIENDLY_TAG;
            }

            m_message += START_TAG + getMessage(message) + END_TAG;
        }

        #region utils
        /// <summary>
        /// Returns the text between the first start tag and the next end tag. With no end tag it
        /// returns everything after the start tag, and with no tags it returns the input as is. For
        /// example, "&lt;isClientFriendly&gt;&lt;ServiceException&gt;Bad
        /// input..&lt;/ServiceException&gt;" gives "Bad input.". A null message throws at IndexOf.
        /// </summary>
        private string getMessage(string message)
        {
            string displayMsg;

            //strip exception tags from message
            int index = message.IndexOf(START_TAG);
            if (index >= 0)
            {
                displayMsg = message.Substring(index + START_TAG.Length);
                index = displayMsg.IndexOf(END_TAG);
                if (index >= 0)
                {
                    displayMsg = displayMsg.Substring(0, index);
                }
            }
            else
            {
                displayMsg = message;
            }

            //exceptions nested within exceptions are sometimes 
            //left with an extra '.' which we may as well update here
            if (displayMsg.EndsWith(".."))
            {
                // Only one character is removed: "Failed.." becomes "Failed.", and "Failed..."
                // becomes "Failed..".
                displayMsg = displayMsg.Substring(0, displayMsg.Length - 1);
            }

            return displayMsg;
        }

        /// <summary>
        /// Determines whether or not to display the message to clients
        /// on the portal
        /// </summary>
        private bool isClientFriendly(string message)
        {
            // The marker may appear anywhere in the text, not only at the start.
            return message.IndexOf(IS_CLIENT_FRIENDLY_TAG) >= 0;
        }

        ///<summary>
        /// This is used by the Portal and other client products
        ///</summary>
        public bool IsClientFriendly
        {
            get
            {
                return isClientFriendly(m_message);
            }
        }

        ///<summary>
        /// This is used by the portal and other client products
        ///</summary>
        public string FriendlyMessage
        {
            get
            {
                // The marker always sits before the start tag, so extracting between the tags
                // drops it too.
                return getMessage(m_message);
            }
        }

        /// <summary>
        /// Used by the portal and other client products, previously 
        /// used by SystemManagement, but we no longer show this
        /// information
        /// </summary>
        public override string Message
        {
            get
            {
                // Returns the tagged text, not plain text. Callers who want display text use
                // FriendlyMessage.
                return m_message;
            }
        }
        #endregion utils

        public override string ToString()
        {
            return m_message;
        }

        /// <summary>
        /// Return general info about the exception in plain text format.
        /// </summary>
        public string getInfoText()
        {
            return getInfo(false);
        }

        /// <summary>
        /// Return general info about the exception in Html format.
        /// </summary>
        public string getInfoHTML()
        {
            return getInfo(true);
        }

        /// <summary>
        /// Gets information and exception stack trace in either plain text or html format.
        /// </summary>
        /// <param name="html">If <see langword="true"/> format information in html otherwise plain text.</param>
        /// <returns>Generated general info about the exception</returns>
        private string getInfo(bool html)
        {
            // Only the separators follow the format. Each inner-exception block also begins with
            // Environment.NewLine, even in HTML.
            var lineBreak = html ? LINE_BREAK_HTML : LINE_BREAK_TEXT;
            Type thisType = GetType();

            var sb = new System.Text.StringBuilder();

            sb.Append("Exception Details: " + thisType.FullName + ":" + Message);
            sb.Append(lineBreak);
            sb.Append("Source Namespace: ");
            // TargetSite is null for an exception that was never thrown.
            sb.Append((TargetSite != null) ? TargetSite.DeclaringType.FullName : String.Empty);

            sb.Append(lineBreak);
            sb.Append(lineBreak);
            sb.Append(lineBreak);

            sb.Append("Stack Trace:");
            sb.Append(lineBreak);

            // Lists the inner chain from the outermost down. This exception's own stack trace is
            // not written.
            for (Exception nestedEx = InnerException;
                 nestedEx != null;
                 nestedEx = nestedEx.InnerException)
            {
                sb.Append(Environment.NewLine);
                thisType = nestedEx.GetType();

                sb.Append("[" + thisType.FullName + "]");
                sb.Append(lineBreak);

                sb.Append("Source Namespace: ");
                sb.Append((nestedEx.TargetSite != null)
                                    ? nestedEx.TargetSite.DeclaringType.FullName
                                    : String.Empty
                         );

                sb.Append(lineBreak);
                sb.Append("Message: " + nestedEx.Message);
                sb.Append(lineBreak);
                sb.Append("Stack trace: " + nestedEx.StackTrace);

                sb.Append(lineBreak);
                sb.Append(lineBreak);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The default ISerializable constructor.
        /// 
        /// This is required by interface
        /// </summary>
        protected ServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            m_message = (string)info.GetValue("m_message", typeof(string));
        }

        /// <summary>
        /// This is required by interface
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_message", m_message);
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Always client-friendly: every constructor passes true or chains to one that does.
    /// </summary>
    [Serializable]
    public class UserVisibleException : ServiceException
    {
        private string m_string;
        private UserVisibleExceptionType m_type = UserVisibleExceptionType.none;

        /// <summary>
        /// This is required by interface
        /// </summary>
        protected UserVisibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            m_string = info.GetString("m_string");
            m_type = (UserVisibleExceptionType)info.GetValue("m_type", typeof(UserVisibleExceptionType));
        }

        /// <summary>
        /// Writes the callback and its type beside the base state.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_string", m_string);
            info.AddValue("m_type", m_type);
            base.GetObjectData(info, context);
        }

        public UserVisibleException(string message)
            : base(message, true)
        {
        }

        public UserVisibleException(string message, Exception innerException) : base(message, innerException, true)
        {
        }

        /// <summary>
        /// The callback overloads without a type default to a JavaScript call.
        /// </summary>
        public UserVisibleException(string message, Exception innerException, string jsCallBack) : this(message, innerException, UserVisibleExceptionType.javaScriptCall, jsCallBack)
        {
        }

        public UserVisibleException(string message, string jsCallBack) : this(message, UserVisibleExceptionType.javaScriptCall, jsCallBack)
        {
        }

        /// <summary>
        /// Chains through this(message) so the client-friendly tag is set before the type and
        /// callback are stored.
        /// </summary>
        public UserVisibleException(string message, UserVisibleExceptionType typeOfCall, string jsCallBack) : this(message)
        {
            m_type = typeOfCall;
            m_string = jsCallBack;
        }

        public UserVisibleException(string message, Exception innerException, UserVisibleExceptionType typeOfCall, string jsCallBack) : base(message, innerException, true)
        {
            m_type = typeOfCall;
            m_string = jsCallBack;

        }


        /// <summary>
        /// The string call to set off when closing the dialog
        /// </summary>
        public string StringType
        {
            get
            {
                return m_string;
            }
            set
            {
                m_string = value;
            }
        }

        /// <summary>
        /// The type of callback to make to the user visible window to close it.
        /// </summary>
        public UserVisibleExceptionType Type
        {
            get
            {
                return m_type;
            }
        }
    }
}
