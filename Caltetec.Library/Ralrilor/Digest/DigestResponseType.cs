/*
 * Lists the digest response kinds and defines a query for global parameters that maps a flag set
 * to empty child elements and back. Each of the Version and Languages flags that is set becomes
 * one child named after it. On load, each such child that is present sets its flag, so the request
 * is carried by which children exist, not by their content.
 */
using System;
using System.Xml;

namespace Ralrilor.Digest
{
    public enum DigestResponseType
    {
        Unknown = 0,
        SessionStart = 1,
        SessionProgress = 2,
        SessionResult = 3,
        SessionTerminate = 4,
        Parameters = 5,
        CommonError = 6
    }
    public class GlobalParamQuery
    {
        #region variables
        private GlobalParam.Params info;
        /// <summary>Parameters</summary>
        public GlobalParam.Params RequiredParams { get { return info; } }
        #endregion

        #region constructors
        public GlobalParamQuery(GlobalParam.Params info)
        {
            this.info = info;
        }
        public GlobalParamQuery(XmlElement root)
        {
            LoadFromXml(root);
        }
        #endregion

        #region methods
        public void FillXmlElement(XmlElement root)
        {
            // A request with both Version and Languages set appends two empty children under root,
            // Version first.
            if ((info & GlobalParam.Params.Version) != 0)
            {
                XmlHelper.AppendChild(root, NameElementVersion);
            }
            if ((info & GlobalParam.Params.Languages) != 0)
            {
                XmlHelper.AppendChild(root, NameElementLanguages);
            }
        }
        private void LoadFromXml(XmlElement root)
        {
            XmlElement temp = root[NameElementVersion];
            if (temp != null)
            {
                info |= GlobalParam.Params.Version;
            }
            temp = root[NameElementLanguages];
            if (temp != null)
            {
                info |= GlobalParam.Params.Languages;
            }
        }
        #endregion

        #region constants
        /// <summary>
        /// These are instance fields, but their initializers run before the constructor body, so
        /// LoadFromXml called from the XML constructor already sees them.
        /// </summary>
        private string NameElementVersion = "Version";
        private string NameElementLanguages = "Languages";
        #endregion
    }
}
