/*
 * Mutable record of one analysed word: its position, its lemma lookup results and its flags, in
 * public fields set after construction.
 */
using System;
using System.Globalization;

namespace Ralrilor.Digest
{
    internal class ProcessedWord
    {
        public int Index;
        public int SentenceNum;
        public bool StopWord;
        public string[] Lemmas;
        public bool FoundInVocabulary;
        public CultureInfo Language = InvariantCultureInfo.Instance;
        public bool IsLink;

        
        public ProcessedWord()
        {
            
        }

        /// <summary>
        /// Lemmas stays null and StopWord and FoundInVocabulary stay false until they are set
        /// afterwards.
        /// </summary>
        public ProcessedWord(int index, int sentenceNum, CultureInfo language, bool isLink)
        {
            Index = index;
            SentenceNum = sentenceNum;
            Language = language;
            IsLink = isLink;
        }
    }


}
