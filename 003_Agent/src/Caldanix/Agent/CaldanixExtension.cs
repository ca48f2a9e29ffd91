using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Caldanix.Agent
{
    /// <summary>
    /// One XML log element: a name, attributes, optional extras (as JSON in an extras child) and
    /// text content. Kept in the Spool through DataContractSerializer.
    /// </summary>
    [DataContract]
    class CaldanixExtension
    {
        [DataMember]
        private string mName;
        [DataMember]
        private Dictionary<string, string> mAttributes = new Dictionary<string, string>();
        [DataMember]
        private string mExtras;
        [DataMember]
        private string mPCDATA;

        public CaldanixExtension(string name)
        {
            mName = name;
        }

        public void SetAttribute(string name, string value)
        {
            mAttributes[name] = value;
        }

        public void SetExtras(Dictionary<object, object> extras)
        {
            mExtras = extras == null ? null : CaldanixJSONSerialiser.Instance.Jsonize(extras);
        }

        /// <summary>
        /// Escape is false when data is already XML (child tags) and true for plain text.
        /// </summary>
        public void SetChildPCDATA(string data, bool escape)
        {
            mPCDATA = escape ? EscapeForXML(data) : data;
        }

        public string ToXML()
        {
            StringBuilder xml = new StringBuilder("<" + mName);
            foreach (KeyValuePair<string, string> attribute in mAttributes)
            {
                if (attribute.Value != null)
                {
                    xml.Append(" " + attribute.Key + "=\"" + EscapeForXML(attribute.Value) + "\"");
                }
            }
            if (mExtras == null && mPCDATA == null)
            {
                return xml.Append("/>").ToString();
            }
            xml.Append(">");
            if (mExtras != null)
            {
                xml.Append("<extras>" + EscapeForXML(mExtras) + "</extras>");
            }
            return xml.Append(mPCDATA + "</" + mName + ">").ToString();
        }

        public static string EscapeForXML(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
