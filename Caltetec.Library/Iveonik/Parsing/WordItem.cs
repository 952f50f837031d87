using System;

namespace Iveonik.Parsing
{
    /// <summary>
    /// The WordItem static class represents a text item of incidental length.
    /// </summary>
    public static class WordItem
    {
        /// <summary>
        /// Array of possible numbers.
        /// </summary>
        public static char[] Numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Array of possible separators.
        /// </summary>
        public static char[] Punctuation = new char[] { '+', '-', '.', ';', '?', ':', '@', '&', '|', '=', 
            '+', '\'', '"', '%', '/', '\\', '(', ')', '$', '_', '!', '<', '>', '[', ']', ',' };
        /// <summary>
        /// Array of possible separators.
        /// </summary>
        public static char[] Nonliterals = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', '.', ';', '?', ':', '@', '&', '|', '=',
            '+', '\'', ',', '%', '/', '\\', '(', ')', '$', '_', '!', '<', '>', '[', ']' };
        /// <summary>
        /// Check if word contains numbers.
        /// </summary>
        /// <param name="word">Checked string.</param>
        /// <returns>True if word contains numbers.</returns>
        public static bool ContainsNumbers(string word)
        {
            // Null or empty gives false.
            return !string.IsNullOrEmpty(word) ? 
                WordItem.ContainsNumbers(word, 0, word.Length) : false;
        }
        public static bool IsNumber(string word)
        {
            return !string.IsNullOrEmpty(word) ?
                WordItem.IsNumber(word, 0, word.Length) : false;
        }
        /// <summary>
        /// The method check words for punctuation.
        /// </summary>
        /// <param name="word">String object with words to check.</param>
        /// <returns>Bool values.</returns>
        public static bool ContainsPunctuation(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }
            else
            {
                // True if any listed character occurs anywhere in the word. Letters, digits and
                // whitespace never count.
                return word.IndexOfAny(WordItem.Punctuation) >= 0 ? true : false;
            }
        }
        /// <summary>
        /// Check if word contains number.
        /// </summary>
        /// <param name="text">Checked string.</param>
        /// <param name="start">Start index.</param>
        /// <param name="length">Word length.</param>
        /// <returns>True if word is number.</returns>
        public static bool ContainsNumbers(string text, int start, int length)
        {
            if (string.IsNullOrEmpty(text)) { return false; }
            // The point after which to stop reading a char from a text.
            int stopPoint = Math.Min(text.Length, start + length);
            for (int index = start; index < stopPoint; index++)
            {
                // Char.IsNumber accepts every Unicode numeric character, for example '½' or
                // superscripts, not only '0'-'9'.
                if (Char.IsNumber(text, index)) { return true; };
            }
            return false;
        }
        /// <summary>
        /// Check if text is a number.
        /// </summary>
        /// <param name="text">Checked string.</param>
        /// <param name="start">Start index.</param>
        /// <param name="length">Word length.</param>
        /// <returns>True if text is a number.</returns>
        public static bool IsNumber(string text, int start, int length)
        {
            if (string.IsNullOrEmpty(text)) { return false; }
            // The point after which to stop reading a char from a text.
            int stopPoint = Math.Min(text.Length, start + length);
            bool isNumber = false;
            // Digits may be mixed with any number of '.' and ',' in any position, but at least one
            // digit is required. "1,000.5" and "1..2" give true; "..," and "-5" give false.
            for (int index = start; index < stopPoint; index++)
            {
                if (Char.IsNumber(text, index)) { isNumber = true; }
                else if ((text[index] != '.') && (text[index] != ',')) { return false; }
            }
            return isNumber;
        }
        /// <summary>
        /// Check if string contains letters.
        /// </summary>
        /// <param name="word">Checked string.</param>
        /// <returns>True if string contains letters.</returns>
        public static bool ContainsLetters(string word)
        {
            return !String.IsNullOrEmpty(word)? 
                WordItem.ContainsLetters(word, 0, word.Length) : false;
        }
        /// <summary>
        /// Check if string contains letters.
        /// </summary>
        /// <param name="text">Checked string.</param>
        /// <param name="start">Start index.</param>
        /// <param name="length">Word length.</param>
        /// <returns>True if string contains letters.</returns>
        public static bool ContainsLetters(string text, int start, int length)
        {
            if (string.IsNullOrEmpty(text)) { return false; }
            // The point after which to stop reading a char from a text.
            int stopPoint = Math.Min(text.Length, start + length);
            for (int index = start; index < stopPoint; index++)
            {
                // Char.IsLetter accepts letters of any script.
                if (Char.IsLetter(text, index)) { return true; };
            }
            return false;
        }
    }
}
