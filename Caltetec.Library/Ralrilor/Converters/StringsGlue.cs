/*
 * Joins lines of text that were broken with CRLF. A hyphen, any whitespace after it and the
 * following CRLF are deleted, so "inter-\r\nnational" becomes "international". A CRLF that follows
 * a word character or a comma, and comes before a word, becomes one space.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralrilor.Converters
{
    public static class StringsGlue
    {
        public static string RemoveNewLines(string text)
        {
            Regex regex = new Regex(@"-\s*\r\n", RegexOptions.IgnoreCase);
            text = regex.Replace(text, String.Empty);
            regex = new Regex(@"[\w,]\s*(?<newline>\r\n)(?=\s*\w)", RegexOptions.IgnoreCase);
            MatchCollection matches =  regex.Matches(text);
            
            StringBuilder sb = new StringBuilder();
            
            int prevEnd = 0;
            foreach (Match match in matches)
            {
                // Copies the text only up to the captured CRLF, so the character before it and any
                // whitespace before the break are kept. For example, "one,\r\ntwo" becomes "one,
                // two".
                sb.Append(text, prevEnd, match.Groups["newline"].Index - prevEnd);
                sb.Append(" ");
                prevEnd = match.Groups["newline"].Index + match.Groups["newline"].Length;
            }

            sb.Append(text, prevEnd, text.Length - prevEnd);
            return sb.ToString();
        }
    }
}
