/*
 * Holds the session identifier of a terminate request, written as a SessionID attribute directly
 * on the given root element rather than on a child.
 */
using System.Xml;

namespace Ralrilor.Digest
{
    public class TerminateQuery
    {
        const string NameAttributeSessionID = "SessionID";

        string sessionID;
        public string SessionID
        {
            get { return sessionID; }
        }
                
        public TerminateQuery(string id)
        {
            sessionID = id;            
        }

        public TerminateQuery(XmlElement root)
        {
            LoadFromXml(root);
        }
        
        public void FillXmlElement(XmlElement root)
        {
            XmlHelper.AppendAttribute(root, NameAttributeSessionID, SessionID);        
        }

        /// <summary>
        /// The attribute is required; without it, reading Value throws.
        /// </summary>
        void LoadFromXml(XmlElement root)
        {
            sessionID = root.Attributes[NameAttributeSessionID].Value;            
        }
    }
}
