/*
 * Describes server-wide parameters: an optional version description, a list of supported
 * languages, and size and timeout limits, all convertible to and from XML. FillXmlElement writes
 * the parts chosen by the Params flags, then the limits, then a formats fragment taken from the
 * resource file. The XmlElement constructor reads version, languages and limits back, leaving
 * anything absent at its default. The nested DigestVersion does the same for its four attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace Ralrilor.Digest
{
    public class GlobalParam
    {
        /// <summary>
        /// Bit flags, so Version | Languages (3) requests both parts, while None writes only the
        /// limits and formats.
        /// </summary>
        [Flags]
        public enum Params
        {
            None = 0,
            Version = 1,
            Languages = 2
        }

        #region Version 
        /// <summary>
        /// Every field has a default, and LoadFromXml overwrites only those whose attribute is
        /// present, so a partial Version element keeps the remaining defaults.
        /// </summary>
        public class DigestVersion
        {           
            #region Xml Names
            string NameAttributeName = "Name";
            string NameAttributeCopyright = "Copyright";
            string NameAttributeMinVersion = "MinVer";
            string NameAttributeMaxVersion = "MaxVer";
            #endregion
            string name = "Digest Server Services";
            public string Name
            {
                get { return name; }
            }
            
            string copyright = "www.ralrilor.com";
            public string Copyright
            {
                get { return copyright; }                
            }
            
            string minVersion = "001.000.000.000";
            public string MinVersion
            {
                get { return minVersion; }                
            }
            
            string maxVersion = "001.000.000.000";
            public string MaxVersion
            {
                get { return maxVersion; }                
            }

            public DigestVersion()
            {

            }
            public DigestVersion(string name, string copyright, string minVersion, string maxVersion)
            {
	            this.name = name;
                this.copyright = copyright;
                this.minVersion = minVersion;
                this.maxVersion = maxVersion;
            }

            public DigestVersion(XmlElement root)
            {
                LoadFromXml(root);
            }

            public void FillXmlElement(XmlElement root)
            {
                XmlHelper.AppendAttribute(root, NameAttributeName, Name);
                XmlHelper.AppendAttribute(root, NameAttributeCopyright, Copyright);
                XmlHelper.AppendAttribute(root, NameAttributeMinVersion, MinVersion);
                XmlHelper.AppendAttribute(root, NameAttributeMaxVersion, MaxVersion);
            }

            private void LoadFromXml(XmlElement root)
            {
                XmlAttribute atr=root.Attributes[NameAttributeName];
                if(atr!=null)
	                this.name=atr.Value;
 
                atr = root.Attributes[NameAttributeCopyright];
                if (atr != null)
                    this.copyright=atr.Value;

                atr = root.Attributes[NameAttributeMinVersion];
                if (atr != null)
                    this.minVersion = atr.Value;

                atr = root.Attributes[NameAttributeMaxVersion];
                if (atr != null)
                    this.maxVersion = atr.Value;
            }
        }
        #endregion

        #region Members & Properties
        DigestVersion version;
        public DigestVersion Version
        {
            get { return version; }
        }        

        /// <summary>
        /// Starts as an empty list, so a GlobalParam built without languages still writes an empty
        /// Languages element when asked; constructors that take a list store that same list object,
        /// not a copy.
        /// </summary>
        List<System.Globalization.CultureInfo> languages = new List<CultureInfo>();
        public List<System.Globalization.CultureInfo> Languages
        {
            get { return languages; }
        }

        int _MaxQuerySize;
        public int MaxQuerySize
        {
            get { return _MaxQuerySize; }
            set { _MaxQuerySize = value; }
        }
        int _MaxTextSize;
        public int MaxTextSize
        {
            get { return _MaxTextSize; }
            set { _MaxTextSize = value; }
        }
        /// <summary>
        /// Defaults to -1, while the other two limits default to 0.
        /// </summary>
        int _MaxTimeout=(-1);
        public int MaxTimeout
        {
            get { return _MaxTimeout; }
            set { _MaxTimeout = value; }
        }
        #endregion

        #region Names in XML
        string NameElementVersion = "Version";
        string NameElementLanguages = "Languages";
        string NameElementLanguage = "Lang";
        string NameAttributeLangID = "ID";
        string NameElementLimits = "Limits";
        string NameAttributeMaxQuerySize = "MaxQuerySize";
        string NameAttributeMaxTextSize = "MaxTextSize";
        string NameAttributeMaxTimeout = "MaxTimeout";
        #endregion

        #region Constructors
        public GlobalParam(DigestVersion version, List<System.Globalization.CultureInfo> languages)
        {
            this.version = version;
            this.languages = languages;
        }

        /// <summary>
        /// Languages stay the empty default list here, while the languages-only constructor leaves
        /// version null, which FillXmlElement then skips.
        /// </summary>
        public GlobalParam(DigestVersion version)
        {
            this.version = version;
        }

        public GlobalParam(List<CultureInfo> languages)
        {
            this.languages = languages;
        }

        public GlobalParam(XmlElement root)
        {
            LoadFromXmlElement(root);
        }
        #endregion

        public void FillXmlElement(XmlElement root, Params requiredParams) 
        {
            // A requested version is omitted without notice when version is null, for example on
            // an object made from a language list alone.
            if ((requiredParams & Params.Version) != 0 && version != null)
            {
                XmlElement vers = XmlHelper.AppendChild(root, NameElementVersion);
                version.FillXmlElement(vers);
            }

            if ((requiredParams & Params.Languages) != 0)
                StoreLanguages(root);
            // Limits and formats are written whatever flags are passed.
            StoreLimits(root);

            // Setting InnerXml re-parses the element's existing content together with the appended
            // resource text and replaces its children, so this step comes after all other children
            // are appended; references taken earlier to those children no longer point into the
            // document.
            StoreFormats(root);
        }

        private void StoreLanguages(XmlElement root)
        {
            XmlElement langs = XmlHelper.AppendChild(root, NameElementLanguages);
            foreach (CultureInfo ci in Languages)
            {
                AddLanguage(langs, ci);
            }
        }

        private void AddLanguage(XmlElement langsElement, System.Globalization.CultureInfo language)
        {
            XmlElement langElement = XmlHelper.AppendChild(langsElement, NameElementLanguage);
            XmlHelper.AppendAttribute(langElement, NameAttributeLangID, LanguagesUtilites.LanguageToXmlString(language));
        }

        /// <summary>
        /// Version is replaced only when a Version child exists; otherwise it stays null, because
        /// the XML path creates no default.
        /// </summary>
        void LoadFromXmlElement(XmlElement root)
        {
            XmlElement vers = root[NameElementVersion];
            if (vers != null)
                version = new DigestVersion(vers);
            
            LoadLanguages(root);
            LoadLimits(root);
        }

        void LoadLanguages(XmlElement root)
        {
            XmlElement langsElement = root[NameElementLanguages];
            if (langsElement != null)
            {
                this.languages = new List<CultureInfo>();
                // GetElementsByTagName matches Lang elements at any depth under Languages, not
                // only direct children; each must carry an ID attribute, or reading its Value
                // throws.
                foreach (XmlElement xmlLanguage in langsElement.GetElementsByTagName(NameElementLanguage))
                {
                    this.languages.Add(LanguagesUtilites.XmlStringToLanguage(xmlLanguage.Attributes[NameAttributeLangID].Value));
                }
            }
        }

        void StoreLimits(XmlElement root)
        {
            XmlElement limits = XmlHelper.AppendChild(root, NameElementLimits);
            // Numbers are written with int.ToString and read with int.Parse, both using the
            // current culture.
            XmlHelper.AppendAttribute(limits, NameAttributeMaxQuerySize, MaxQuerySize.ToString());
            XmlHelper.AppendAttribute(limits, NameAttributeMaxTextSize, MaxTextSize.ToString());
            XmlHelper.AppendAttribute(limits, NameAttributeMaxTimeout, MaxTimeout.ToString());
        }

        void LoadLimits(XmlElement root)
        {
            XmlElement limits = root[NameElementLimits];
            // Limits are all or nothing: if the element exists, each of the three attributes must
            // be present and parse as an int, otherwise an exception is thrown; without the
            // element the current values remain.
            if (limits != null)
            {
                MaxQuerySize = int.Parse(limits.Attributes[NameAttributeMaxQuerySize].Value);
                MaxTextSize = int.Parse(limits.Attributes[NameAttributeMaxTextSize].Value);
                MaxTimeout = int.Parse(limits.Attributes[NameAttributeMaxTimeout].Value);
            }
        }

        void StoreFormats(XmlElement root)
        {
            root.InnerXml += Resource.FormatsXML;
        }
    }
}
