/*
 * Reports session progress as a Progress child element whose text is the description and whose
 * Done attribute holds the completed amount as a float.
 */
using System;
using System.Xml;

namespace Ralrilor.Digest
{
    public class ProgressResponse
    {
        const string NameElementProgress = "Progress";
        const string NameAttributeDone = "Done";
        
        float done;
        public float Done
        {
            get { return done; }
        }
        string description;
        public string Description
        {
            get { return description; }
        }

        public ProgressResponse(float done, string description)
        {
            this.done = done;
            this.description = description;
        }
        public ProgressResponse(XmlElement root)
        {
            LoadFromXml(root);
        }
                        
        public void FillXmlElement(XmlElement root)
        {
            XmlElement progress = XmlHelper.AppendChild(root, NameElementProgress);
            progress.InnerText = Description;

            // Writing and reading both use the invariant number format, so 0.5 is stored as "0.5"
            // whatever the locale of either side, where some cultures would use a comma.
            System.Globalization.NumberFormatInfo ni = System.Globalization.NumberFormatInfo.InvariantInfo;
            XmlHelper.AppendAttribute(progress, NameAttributeDone, done.ToString(ni));
        }

        void LoadFromXml(XmlElement root)
        {
            XmlElement progress = root[NameElementProgress];

            description = progress.InnerText;
            
            System.Globalization.NumberFormatInfo ni = System.Globalization.NumberFormatInfo.InvariantInfo;
            // A Done value that does not parse raises an exception naming the raw text, rather
            // than leaving done at 0.
            if (!float.TryParse(progress.Attributes[NameAttributeDone].Value, System.Globalization.NumberStyles.Float, ni, out done))
                throw new Exception("Invalid float data :" + progress.Attributes[NameAttributeDone].Value);
        }        
    }
}
