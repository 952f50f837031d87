/*
 * Carries a session identifier for a progress query, writing it as the SessionID attribute of a
 * given element and reading it back from that same attribute.
 */
namespace Ralrilor.Digest
{
    public class ProgressQuery
    {
        #region constants
        private const string NameAttributeSessionID = "SessionID";
        #endregion

        #region variables
        private string sessionID;
        #endregion

        #region properties
        public string SessionID { get { return sessionID; } }

        #endregion

        #region constructors
        public ProgressQuery(string id)
        {
            sessionID = id;
        }

        public ProgressQuery(System.Xml.XmlElement root)
        {
            LoadFromXml(root);
        }
        #endregion

        #region methods
        public void FillXmlElement(System.Xml.XmlElement root)
        {

            XmlHelper.AppendAttribute(root, NameAttributeSessionID, SessionID);

        }
        private void LoadFromXml(System.Xml.XmlElement root)
        {
            // A missing SessionID attribute makes the indexer return null, so this throws instead
            // of leaving the ID unset.
            sessionID = root.Attributes[NameAttributeSessionID].Value;
        }
        #endregion
    }
}
