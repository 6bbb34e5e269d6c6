/*
 * Serializable pair of a message ID and a stored dialog result, both written as XML attributes so
 * that lists of them can persist inside the preferences file.
 */
using System;
using System.Xml.Serialization;

namespace Sollavo.TorreVex.DataModel
{
    [Serializable]
    public class Message
    {
        /// <summary>
        /// Needed by XmlSerializer, which builds the instance before it sets the properties.
        /// </summary>
        public Message()
	    {
	    }

        public Message(int id, int dialogResult)
	    {
            this.m_id = id;
            this.m_dialogResult = dialogResult;
	    }

        private int m_id;

        [XmlAttribute("id")]
        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private int m_dialogResult;

        [XmlAttribute("dialogResult")]
        public int DialogResult
        {
            get { return m_dialogResult; }
            set { m_dialogResult = value; }
        }
    }
}
