/*
 * Represents a typed response document built on BaseResponse. It either parses incoming XML,
 * letting the base class load its part and reading the Type attribute into ResponseType, or starts
 * a new empty root element for a given type with supplied errors and warnings. The root element is
 * kept as ResponseParams, so content other code places there travels with the response.
 * Serialising fills that same element with the type and the base content, then emits its owning
 * document as a string or as bytes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Ralrilor.Digest
{
    public class DigestResponse : BaseResponse
    {
        const string NameAttributeType = "Type";
        const string NameElementRoot = "DQR";

        XmlElement responseParams;
        public XmlElement ResponseParams
        {
            get
            {
                return responseParams;
            }
        }

        DigestResponseType responseType;
        public DigestResponseType ResponseType
        {
            get
            {
                return responseType;
            }
        }
        #region Constructors 
        /// <summary>
        /// The three parsing constructors run the same sequence: load the document, let the base
        /// read the root, map the Type attribute, keep the root. A root without a Type attribute
        /// throws when its Value is read.
        /// </summary>
        public DigestResponse(string xmlString)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            LoadFromXmlElement(doc.DocumentElement);

            //load type
            responseType = GetTypeFromString(doc.DocumentElement.Attributes[NameAttributeType].Value);
            responseParams = doc.DocumentElement;
        }

        public DigestResponse(Stream xmlData)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlData);
            LoadFromXmlElement(doc.DocumentElement);

            //load type
            responseType = GetTypeFromString(doc.DocumentElement.Attributes[NameAttributeType].Value);
            responseParams = doc.DocumentElement;
        }

        public DigestResponse(byte[] xmlData)
        {
            XmlDocument doc = new XmlDocument();
            MemoryStream stream = new MemoryStream(xmlData);
            doc.Load(stream);
            LoadFromXmlElement(doc.DocumentElement);

            //load type
            responseType = GetTypeFromString(doc.DocumentElement.Attributes[NameAttributeType].Value);
            responseParams = doc.DocumentElement;
        }

        /// <summary>
        /// Compares upper-cased text, so "sessionstart" and "SessionStart" both map to
        /// SessionStart; text matching none of the six names gives Unknown instead of an error.
        /// </summary>
        private DigestResponseType GetTypeFromString(string st)
        {
            if (st.ToUpper() == DigestResponseType.Parameters.ToString().ToUpper())
                return DigestResponseType.Parameters;

            if (st.ToUpper() == DigestResponseType.SessionProgress.ToString().ToUpper())
                return DigestResponseType.SessionProgress;
            
            if (st.ToUpper() == DigestResponseType.SessionResult.ToString().ToUpper())
                return DigestResponseType.SessionResult;

            if (st.ToUpper() == DigestResponseType.SessionStart.ToString().ToUpper())
                return DigestResponseType.SessionStart;

            if (st.ToUpper() == DigestResponseType.SessionTerminate.ToString().ToUpper())
                return DigestResponseType.SessionTerminate;

            if (st.ToUpper() == DigestResponseType.CommonError.ToString().ToUpper())
                return DigestResponseType.CommonError;

            return DigestResponseType.Unknown;
        }
                
        public DigestResponse(DigestResponseType type)
        {
            CreateResponse(type, new List<LogMessage>(), new List<LogMessage>());
        }

        public DigestResponse(DigestResponseType type, List<LogMessage> errors, List<LogMessage> warnings)
        {                        
            CreateResponse(type, errors, warnings);            
        }

        /// <summary>
        /// Clears the inherited error and warning lists before adding the given ones, so the
        /// response holds only what was passed here; the new root is an empty element named by
        /// NameElementRoot.
        /// </summary>
        void CreateResponse(DigestResponseType type, List<LogMessage> errors, List<LogMessage> warnings)
        {
            this.responseType = type;
            Errors.Clear();
            Warnings.Clear();
            AddRangeErrorsAndWarnings(errors, warnings);                                         
            
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<" + NameElementRoot + "/>");
            responseParams = doc.DocumentElement;
        }
        #endregion

        /// <summary>
        /// Writes into responseParams itself rather than into a copy and returns its owner, so the
        /// result includes whatever has been added to ResponseParams up to this call.
        /// </summary>
        XmlDocument ToXMLDocument()
        {            
            FillXmlElement(responseParams);
            return responseParams.OwnerDocument;        
        }

        public string ToXMLString()
        {
            return ToXMLDocument().OuterXml;
        }

        public override void FillXmlElement(XmlElement root)
        {
            XmlHelper.AppendAttribute(root, NameAttributeType, ResponseType.ToString());
            base.FillXmlElement(root);
        }

        public byte[] ToArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ToXMLDocument().Save(stream);
                return stream.ToArray();
            }
        }
    }
}
