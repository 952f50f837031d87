/*
 * Splits raw text into word tokens with one shared compiled regex. Also finds a file by checking a
 * folder and then each of its parents in turn.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralrilor.Digest
{
    public static class ParseUtilites
    {
        #region Словарь слов доступных для анализа.
        // Работает и для арабских и для кирилических фраз.
        static System.Text.RegularExpressions.Regex WordsRegex = 
            new System.Text.RegularExpressions.Regex
            (
                @"(?:\w|\\|/|_)+(?:(?:\w|\.|:|-|'|\\|/|_|@)+(?:\w|\\|/|_))?", 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase            | 
                System.Text.RegularExpressions.RegexOptions.Compiled | 
                System.Text.RegularExpressions.RegexOptions.Singleline | 
                System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace
            );
        #endregion

        /// <summary>
        /// Returns the tokens in text order; null or empty input gives an empty list. Dots, colons,
        /// hyphens, apostrophes and @ are kept inside a token but never at its ends, so "see
        /// e-mail." yields "see" and "e-mail".
        /// </summary>
        public static List<string> FindWords(string rawText)
        {
            
            List<String> words = new List<string>();
            

            if (!String.IsNullOrEmpty(rawText))
            {
                MatchCollection matches = WordsRegex.Matches(rawText);
                foreach (Match item in matches)
                {
                    words.Add(item.Value);
                }
            }


            return words;
        }


        /// <summary>
        /// Returns the first existing path, or an empty string once the root has been checked. For
        /// example, starting from C:\a\b it checks C:\a\b\f, then C:\a\f, then C:\f.
        /// </summary>
        public static string SearchFileInFolders(string initialPath, string filename)
        {
            do
            {
                String searchedPath = Path.Combine(initialPath, filename);
                if (File.Exists(searchedPath))
                {
                    return searchedPath;
                }

                initialPath = Path.GetDirectoryName(initialPath);
            }
            while (!String.IsNullOrEmpty(initialPath));

            return String.Empty;
        }
    }
}
