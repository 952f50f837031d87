/*
 * Turns Digest XML data into text entities. IsDigest accepts data only when its first XML node is
 * named RalrilorDigest. After that check, GetTextEntities parses the data with
 * TextProcessingResult and emits one TextEntity per document, whose text is the document's digest
 * sentences, one per line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralrilor.Converters;

using System.IO;

namespace Ralrilor.Digest
{
    public class DigestConverter:BaseFormatConverter
    {
        public DigestConverter(bool dosFormattingEnabled)
            : base(dosFormattingEnabled)
        { }

        public override List<TextEntity> GetTextEntities(string filename, byte[] data)
        {
            List<TextEntity> entities = new List<TextEntity>();
            if (!IsDigest(filename, data))
                throw new Exception("File does not match the file format Digest");
            MemoryStream msin = new MemoryStream(data);
            TextProcessingResult tpr = new TextProcessingResult(msin);
            msin.Close();

            FileInfo fi = new FileInfo(filename);
            for (int i = 0; i < tpr.Documents.Count; i++)
            {
                List<ITextSource> sentences = tpr.Documents[i].Digest.Sentences;
                StringBuilder sb = new StringBuilder();
                foreach (ITextSource item in sentences)
                {
                    sb.AppendLine(item.Text);
                }
                // The entity name uses only the file's name part, so C:\in\a.xml with document d1
                // gives a.xml\d1.
                entities.Add(new TextEntity(new SourceInfo(),fi.Name + "\\" + tpr.Documents[i].Name, sb.ToString()));
            }
            return entities;
        }

        const string NameElementRoot = "RalrilorDigest";
        public static bool IsDigest(string filename, byte[] data)
        {
            MemoryStream msin = new MemoryStream(data);
            System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(msin);
            xtr.XmlResolver = null;
            try
            {
                // Only the first node is read, so an XML declaration, comment or whitespace before
                // the root makes Name differ and the check fails; unreadable XML also returns
                // false.
                xtr.Read();
            }
            catch
            {
                return false;
            }
            if (!xtr.Name.Equals(NameElementRoot))
                return false;
            return true;
        }
    }
}
