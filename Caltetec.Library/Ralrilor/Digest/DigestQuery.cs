/*
 * Wraps a digest query as an XML element whose root carries the query kind in a Type attribute.
 * Parsing XML text or bytes reads the kind from that attribute and keeps the parsed root so
 * parameters can be read later. Building from a kind alone starts an empty DQ root. ToXMLString
 * and ToArray both write the Type attribute onto the held root and then emit its whole owner
 * document.
 */
using System;
using System.IO;
using System.Xml;


namespace Ralrilor.Digest
{
    /// <summary>
    /// Member names are the wire values: GetTypeFromString matches incoming text against them and
    /// FillXmlElement writes QueryType.ToString(), so renaming a member changes the format.
    /// </summary>
    public enum DigestQueryType
    {
        UNKNOWN = 0,
        ANNOTATE = 1,
        GETPROGRESS = 2,
        TERMINATE = 3,
        GETGLOBALPARAM = 4
    }
    public class DigestQuery
    {
        #region variables
        private XmlElement queryParams;
        private DigestQueryType queryType;
        #endregion

        #region properties
        public XmlElement QueryParams { get { return queryParams; } }
        public DigestQueryType QueryType { get { return queryType; } }
        #endregion

        #region constructors
        public DigestQuery(String xmlString)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the input
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);
            // If the root has no Type attribute, the indexer yields null and reading Value throws
            // a NullReferenceException.
            queryType = GetTypeFromString(doc.DocumentElement.Attributes[NameAttributeType].Value);
            queryParams = doc.DocumentElement;
        }
        public DigestQuery(byte[] xmlData)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(xmlData));
            queryType = GetTypeFromString(doc.DocumentElement.Attributes[NameAttributeType].Value);
            queryParams = doc.DocumentElement;
        }

        /// <summary>
        /// Compares upper-cased text against each member name, so "getProgress" yields GETPROGRESS;
        /// text that matches no member, including "unknown", maps to UNKNOWN.
        /// </summary>
        private DigestQueryType GetTypeFromString(String st)
        {
            if (st.ToUpper() == DigestQueryType.ANNOTATE.ToString().ToUpper())
            {
                return DigestQueryType.ANNOTATE;
            }
            else if (st.ToUpper() == DigestQueryType.GETGLOBALPARAM.ToString().ToUpper())
            {
                return DigestQueryType.GETGLOBALPARAM;
            }
            else if (st.ToUpper() == DigestQueryType.GETPROGRESS.ToString().ToUpper())
            {
                return DigestQueryType.GETPROGRESS;
            }
            else if (st.ToUpper() == DigestQueryType.TERMINATE.ToString().ToUpper())
            {
                return DigestQueryType.TERMINATE;
            }
            else return DigestQueryType.UNKNOWN;
        }
        public DigestQuery(DigestQueryType type)
        {
            queryType = type;
            XmlDocument doc = new XmlDocument();
            // The kind is not stored in the XML yet; FillXmlElement adds it when the query is
            // serialized.
            doc.LoadXml("<" + NameElementRoot + "/>");
            queryParams = doc.DocumentElement;
        }
        #endregion

        #region methods
        private XmlDocument ToXMLDocument()
        {
            FillXmlElement(queryParams);
            return queryParams.OwnerDocument;
        }
        public String ToXMLString()
        {
            return ToXMLDocument().OuterXml;
        }
        private void FillXmlElement(XmlElement root)
        {
            XmlHelper.AppendAttribute(root, NameAttributeType, QueryType.ToString());
        }

        public byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();
            ToXMLDocument().Save(stream);
            return stream.ToArray();
        }
        #endregion

        #region constants
        private const string NameAttributeType = "Type";
        private const string NameElementRoot = "DQ";
        #endregion
    }
}
