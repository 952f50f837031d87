/*
 * A set of WordItems keyed by their Word text, so an item whose text is already present is
 * ignored. Words returns the stored items copied into a new array, and Text joins their words with
 * single spaces. Count is a public field that callers set, and CountDescComparer uses it to sort
 * combinations by descending count.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    public class WordsCombination
    {
        private Dictionary<string, WordItem> _words = new Dictionary<string, WordItem>();

        public int Count;

        public WordsCombination() { }

        public WordsCombination(IList<WordItem> words)
        {
            foreach (WordItem w in words)
            {
                AddWord(w);
            }
        }

        ///<summary>
        ///Копирующий конструктор
        ///</summary>
        ///<param name="source"></param>
        public WordsCombination(WordsCombination source)
        {
            // Rebuilds each word from its text alone, so hyperlink flags are dropped. Count is not
            // copied and stays 0.
            foreach (WordItem word in source.Words)
                AddWord(new WordItem(word.Word));
        }

        ///<summary>
        ///Компаратор 
        ///Используется для сортировки по Count
        ///</summary>
        public class CountDescComparer : IComparer<WordsCombination>
        {
            public CountDescComparer() { }
            public int Compare(WordsCombination x, WordsCombination y)
            {
                // Subtracting x from y gives descending order. Example: x.Count 5 and y.Count 3
                // give -2 and return -1, so x sorts first.
                float res = y.Count - x.Count;

                if (res > 0)
                    return 1;
                if (res < 0)
                    return -1;
                return 0;
            }
        }

        public void AddWord(WordItem word)
        {
            // When the text repeats, the first item added is kept.
            if (!_words.ContainsKey(word.Word)) _words.Add(word.Word, word);
        }

        public void RemoveWord(string word)
        {
            _words.Remove(word);
        }

        public WordItem[] Words
        {
            get
            {
                // Callers get a fresh array, so changing it does not affect the set.
                WordItem[] result = new WordItem[_words.Values.Count];
                _words.Values.CopyTo(result, 0);

                return result;
            }
        }

        public string Text
        {
            get
            {
                // Words appear in dictionary enumeration order. Example: "red" then "car" gives
                // "red car", and an empty set gives "".
                string text = "";

                foreach (string key in _words.Keys)
                    if (text == "") text += _words[key].Word;
                    else text += " " + _words[key].Word;

                return text;
            }
        }
    }
}
