/*
 * Strips one of three fixed suffixes from the end of a name, trying WordML, OpenDocument and
 * PresentationML in that order; for example, a.docx\WordML.xml becomes a.docx.
 */
using System;

namespace Ralrilor.Digest
{
    class NameCorrector
    {
        public const string WordML = "\\WordML.xml";
        public const string OpenDocument = "\\OpenDocument.xml";
        public const string PresentationML = "\\PresentationML.xml";

        public static string MakeNameCorrectly(string name)
        {
            name = MakeNameCorrectly(name, WordML);
            name = MakeNameCorrectly(name, OpenDocument);
            name = MakeNameCorrectly(name, PresentationML);
            return name;
        }

        static string MakeNameCorrectly(string name,string removingPart)
        {
            int start = name.Length - removingPart.Length;
            // IndexOf finds the first occurrence, so a name that also contains the suffix earlier
            // is left unchanged.
            if (start >= 0 && name.IndexOf(removingPart) == start)
            {
                return name.Substring(0, start);
            }
            return name;
        }
    }
}
