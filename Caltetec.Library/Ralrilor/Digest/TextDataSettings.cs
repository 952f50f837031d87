/*
 * Describes a data block by its text format and an optional name, and converts it to and from
 * UTF-8 XML bytes shaped as a DATA element with Format and Name attributes. AsBinaryArray builds
 * that element from the properties, and the byte-array constructor parses it back through
 * LoadFromBinaryArray and LoadSettings. The format defaults to BINARY both for a new instance and
 * when the attribute is absent.
 */
using System;
using System.Text;

namespace Ralrilor.Digest
{
    public class TextDataSettings
    {
        #region constants
        private const string NameElementRoot = "DATA";
        private const string NameAttributeTextType = "Format";
        private const string NameAttributeName = "Name";
        #endregion

        #region variables
        private TextType typeOfText = TextType.BINARY;
        private String name;
        #endregion

        #region properties
        public TextType TypeOfText { get { return typeOfText; } set { typeOfText = value; } }
        public String Name { get { return name; } set { name = value; } }
        #endregion

        #region constructors
        public TextDataSettings()
        {
        }
        public TextDataSettings(TextType textType)
        {
            typeOfText = textType;
        }
        public TextDataSettings(String name, TextType textType)
        {
            this.name = name;
            typeOfText = textType;
        }
        #endregion

        #region methods

        public byte[] AsBinaryArray()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<" + NameElementRoot + "/>");
            XmlHelper.AppendAttribute(doc.DocumentElement, NameAttributeTextType, TypeOfText.ToString());
            // A null name is left out, so the element then has only the Format attribute.
            if (Name != null)
            {
                XmlHelper.AppendAttribute(doc.DocumentElement, NameAttributeName, Name);
            }
            return Encoding.UTF8.GetBytes(doc.OuterXml);
        }
        public TextDataSettings(byte[] data)
        {
            LoadFromBinaryArray(data);
        }
        private void LoadFromBinaryArray(byte[] data)
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.LoadXml(Encoding.UTF8.GetString(data));
            LoadSettings(xDoc.DocumentElement);
        }
        private void LoadSettings(System.Xml.XmlElement element)
        {
            String textType = element.GetAttribute(NameAttributeTextType);
            // Reset before parsing so that a missing or empty Format attribute leaves BINARY
            // instead of any earlier value.
            typeOfText = TextType.BINARY;
            if (!String.IsNullOrEmpty(textType))
            {
                typeOfText = TextTypeFromString(textType);
            }

            // GetAttribute returns an empty string for a missing attribute, so a name that was
            // null when written comes back as empty, not null.
            name = element.GetAttribute(NameAttributeName);
        }
        /// <summary>
        /// Compares case-insensitively by member name, so "url" gives URL; an unrecognised value
        /// gives Unknown, not the BINARY default.
        /// </summary>
        private TextType TextTypeFromString(String value)
        {
            if (value.ToUpper() == TextType.BINARY.ToString().ToUpper())
                return TextType.BINARY;
            if (value.ToUpper() == TextType.PLAIN.ToString().ToUpper())
                return TextType.PLAIN;
            if (value.ToUpper() == TextType.URL.ToString().ToUpper())
                return TextType.URL;
            if (value.ToUpper() == TextType.XML.ToString().ToUpper())
                return TextType.XML;
            return TextType.Unknown;
        }
        #endregion
    }
}
