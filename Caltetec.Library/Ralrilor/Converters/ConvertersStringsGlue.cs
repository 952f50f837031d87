/*
 * Rejoins text wrapped at CRLF line ends: a hyphen, optional whitespace and CRLF are deleted to
 * join split words, then other CRLFs between words become single spaces.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace Ralrilor.Converters
{
    public static class StringsGlue
    {
        public static string RemoveNewLines(string text)
        {
            Regex hyphWithNewLine = new Regex(@"-\s*\r\n", RegexOptions.IgnoreCase);
            text = hyphWithNewLine.Replace(text, "");
            Regex anotherNewLine = new Regex(@"[\w,]\s*(?<newline>\r\n)(?=\s*\w)", RegexOptions.IgnoreCase);
            MatchCollection mcol = anotherNewLine.Matches(text);
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            foreach (Match m in mcol)
            {
                // Only the named newline group is replaced, so the text before it and the word
                // after it are kept: "end,\r\nnext" becomes "end, next".
                sb.Append(text, pos, m.Groups["newline"].Index - pos);
                sb.Append(" ");
                pos = m.Groups["newline"].Index + m.Groups["newline"].Length;
            }
            sb.Append(text, pos, text.Length - pos);
            return sb.ToString();
        }
    }
}
