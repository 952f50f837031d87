/*
 * Wraps the session identifier returned when processing starts, stored as the SessionID attribute
 * of a Result child element and read back from the same place.
 */
using System.Xml;

namespace Ralrilor.Digest
{
    public class ProcessingStartedResponse
    {
        const string NameElementResult = "Result";
        
        const string NameAttributeSessionID = "SessionID";
        string sessionID;
        public string SessionID
        {
            get { return sessionID; }
        }


        public ProcessingStartedResponse(string id)
        {
            this.sessionID = id;            
        }        

        public ProcessingStartedResponse(XmlElement root)
        {
            LoadFromXml(root);
        }

        public void FillXmlElement(XmlElement root)
        {
            XmlElement element = XmlHelper.AppendChild(root, NameElementResult);
            XmlHelper.AppendAttribute(element, NameAttributeSessionID, this.SessionID);
        }

        /// <summary>
        /// The Result child and its SessionID attribute must both exist; otherwise a null is
        /// dereferenced and an exception is thrown.
        /// </summary>
        void LoadFromXml(XmlElement root)
        {
            XmlElement element = root[NameElementResult];
            this.sessionID = element.Attributes[NameAttributeSessionID].Value;
        }
    }
}
