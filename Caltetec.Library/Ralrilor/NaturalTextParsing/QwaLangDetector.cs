using System;
using System.Collections.Generic;

namespace Ralrilor.NaturalTextParsing
{
	/// <summary>
	/// Language detector on QuickWeightAlgorithm
	/// </summary>
	public sealed class QwaLangDetector : ITextPostprocessor
	{
		/// <summary>
		/// True, if text confidently detected. 
		/// False, if some text areas in the middle of the text were not detected, or text languages list is empty.		
		/// </summary>
		private bool fConfidentlyDetected = false;
	
        /// <summary>
        /// True: the text can be detected incorrectly in point, when the algorithm can't find correct language
        /// False: the text with such part will be cancelled
        /// </summary>
        private bool fStrictMode = true;

		/// <summary>
		/// Quick and dirty language detector
		/// </summary>
		Qwa detector;

		/// <summary>
		/// One entry per sentence: a holder index, or -1 when no language is assigned.
		/// </summary>
		private WeightedLanguage[] fTextLanguages;
		private WeightedLanguage[][] fSentencesLanguages;
		private int[] fMainSentencesLanguage;
		
		/// <summary>
		/// Returns language count
		/// </summary>
		/// <returns></returns>
		public int LanguagesCount()
		{
			return this.detector.Holders.Count;
		}

		private WeightedLanguage[] InitialWeightedLanguageArray()
		{
			WeightedLanguage[] result = new WeightedLanguage[detector.Holders.Count];
			for(int i = 0; i < result.Length; i++)
			{
				// This assigns fields on array elements in place, which relies on WeightedLanguage
				// being a value type.
				result[i].Language = i;
				result[i].Weight = 0;
			}
			return result;
		}

		private void DirtyLanguagesDetect(Sentence sentence, int sentenceIndex)
		{
			WeightedLanguage[] detectResult = InitialWeightedLanguageArray();

			List<string> sentenceWords = new List<string>();
			for(int i = 0; i < sentence.Words.Count; i++)
			{
				// Links are skipped so their letters do not vote for a language.
				if ((sentence.Words[i] as Word).IsURL) continue;
				sentenceWords.AddRange(Qwa.TextToWords(sentence.Words[i].Text));
			}

			long[] weights = detector.Weight(sentenceWords);
			for (int i = 0; i < weights.Length; i++)
				detectResult[i].Weight = weights[i];
            // Everything below treats index 0 as the heaviest, so this relies on WeightedLanguage
            // sorting by descending weight.
            Array.Sort(detectResult);

            // cut languages with zero-based weight
            for (int i = 0; i < detectResult.Length; i++)
			{
				if (detectResult[i].Weight <= 0)
				{
					// Every weight after the first non-positive one is also non-positive, so the
					// result can be empty.
					detectResult = CutArray(detectResult, i);
					break;
				}
			}
			
			// Get sentence language and correct it, if its behavior is very strange...
			if (IsConfidentlyDetected(detectResult))
			{
				fMainSentencesLanguage[sentenceIndex] = detectResult[0].Language;
			}
			else
			{
				fMainSentencesLanguage[sentenceIndex] = -1;
			}
			fSentencesLanguages[sentenceIndex] = detectResult;
		}

		/// <summary>
		/// Confident means the best weight is at least 20 and the runner-up is at most two thirds
		/// of it. For example, 30 against 21 fails (60 &lt; 63), while 30 against 20 passes.
		/// </summary>
		private bool IsConfidentlyDetected(WeightedLanguage[] detectResult)
		{
            if (detectResult.Length == 0) return false;
			if (detectResult[0].Weight < 20) return false;
            if (detectResult.Length > 1 && detectResult[0].Weight * 2 < detectResult[1].Weight * 3) return false;
			return true;
		}

		/// <summary>
		/// Fills an undetected sentence from its neighbours. Nothing happens with fewer than two
		/// sentences or when both neighbours are -1.
		/// </summary>
		private void ProcessNonConfidentlySentence(int sentenceIndex, bool inStrictCorrection)
		{
			if ((sentenceIndex < 0) || 
                (sentenceIndex >= fMainSentencesLanguage.Length) ||
				(fMainSentencesLanguage.Length < 2)) return;
			int previousSentenceLanguage, nextSentenceLanguage;
			if (sentenceIndex == 0)
			{
				previousSentenceLanguage = -1;
				nextSentenceLanguage = fMainSentencesLanguage[sentenceIndex + 1];
			}
			else if (sentenceIndex == fMainSentencesLanguage.Length - 1)
			{
				previousSentenceLanguage = fMainSentencesLanguage[sentenceIndex - 1];
				nextSentenceLanguage = -1;
			}
			else
			{
				previousSentenceLanguage = fMainSentencesLanguage[sentenceIndex - 1];
				nextSentenceLanguage = fMainSentencesLanguage[sentenceIndex + 1];
			}

			if ((previousSentenceLanguage == -1) && (nextSentenceLanguage == -1)) return;

			// Strict correction, or no candidates at all: take the only known neighbour, or both
			// when they agree. Disagreeing neighbours leave -1.
			if (inStrictCorrection || (fSentencesLanguages[sentenceIndex].Length == 0))
			{
				if (previousSentenceLanguage == -1)
				{
					fMainSentencesLanguage[sentenceIndex] = nextSentenceLanguage;
					return;
				}
				if ((nextSentenceLanguage == -1) || (previousSentenceLanguage == nextSentenceLanguage))
				{
					fMainSentencesLanguage[sentenceIndex] = previousSentenceLanguage;
					return;
				}
			}
			else
			{
				// Otherwise a neighbour is adopted only when it matches the sentence's own top
				// candidate.
				if ((previousSentenceLanguage == -1) && 
					(nextSentenceLanguage == fSentencesLanguages[sentenceIndex][0].Language))
				{
					fMainSentencesLanguage[sentenceIndex] = nextSentenceLanguage;
					return;
				}

				if ((nextSentenceLanguage == -1) && 
					(previousSentenceLanguage == fSentencesLanguages[sentenceIndex][0].Language))
				{
					fMainSentencesLanguage[sentenceIndex] = previousSentenceLanguage;
					return;
				}

				if ((previousSentenceLanguage == nextSentenceLanguage) && 
					(previousSentenceLanguage == fSentencesLanguages[sentenceIndex][0].Language))
				{
					fMainSentencesLanguage[sentenceIndex] = previousSentenceLanguage;
					return;
				}
			}
		}
		
		private void SortAndCutCommonLanguagesList(bool inStrictCorrection)
		{
			// Counts sentences per language into fTextLanguages, so the array must start at zero
			// weights.
			int sentenceLanguagesCount = fMainSentencesLanguage.Length;
			for (int i = 0; i < sentenceLanguagesCount; i++)
			{
				if (fMainSentencesLanguage[i] >= 0)
				{
					fTextLanguages[fMainSentencesLanguage[i]].Weight++;
				}
			}

			Array.Sort(fTextLanguages);

			// Index 0 exists because the constructor rejects an empty holder list. A zero top
			// count means no sentence was assigned.
			if (fTextLanguages[0].Weight == 0)
			{
				fTextLanguages = new WeightedLanguage[0];
				return;
			}
			for (int i = 0; i < fTextLanguages.Length; i++)
			{
				if (fStrictMode && (!inStrictCorrection))
				{
					// Drops languages with at most a tenth of the top count. For example, with a
					// top of 40, a language with 4 is cut and one with 5 stays.
					if (fTextLanguages[i].Weight * 10 <= fTextLanguages[0].Weight)
					{
						fTextLanguages = CutArray(fTextLanguages, i);
						return;
					}
				}
				else
				{
					if (fTextLanguages[i].Weight <= 0)
					{
						fTextLanguages = CutArray(fTextLanguages, i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// PostprocessText
		/// </summary>
		/// <param name="textDivider"></param>
		public void PostprocessText(TextDivider textDivider)
		{
			Clear();

			int detectedSentences = 0;
			int sentencesWithWords = 0;
			int sentencesCount = textDivider.Sentences.Count;
			fTextLanguages = InitialWeightedLanguageArray();
			fMainSentencesLanguage = new int[sentencesCount];
			for (int i = 0; i < fMainSentencesLanguage.Length; i++) this.fMainSentencesLanguage[i] = -1;
			fSentencesLanguages = new WeightedLanguage[sentencesCount][];
			for (int i = 0; i < fSentencesLanguages.Length; i++) this.fSentencesLanguages[i] = new WeightedLanguage[0];
			
			for (int i = 0; i < sentencesCount; i++)
			{
				Sentence sentence = textDivider.Sentences[i] as Sentence;
				if (sentence.Words.Count > 0)
				{
					DirtyLanguagesDetect(sentence, i);
					sentencesWithWords++;
					if (fMainSentencesLanguage[i] >= 0) detectedSentences++;
				}
			}

			// Measured before neighbour filling: at least half of the sentences with words must be
			// detected on their own. 3 of 5 passes; 2 of 5 fails.
			fConfidentlyDetected = sentencesWithWords > 0 && detectedSentences * 2 >= sentencesWithWords;

			// The forward sweep lets a language flow down through runs of undetected sentences,
			// since each fill is visible to the next index.
			for (int i = 0; i < sentencesCount; i++)
			{
				if (fMainSentencesLanguage[i] < 0)
				{
					ProcessNonConfidentlySentence(i, false);
				}
			}
			
			// The backward sweep covers runs at the start, which have no detected predecessor.
			for (int i = sentencesCount - 1; i >= 0; i--)
			{
				if (fMainSentencesLanguage[i] < 0)
				{
					ProcessNonConfidentlySentence(i, false);
				}
			}
			
			SortAndCutCommonLanguagesList(false);

			if (fStrictMode)
			{
				bool [] mainLangsList = new bool[this.LanguagesCount()];
				for (int i = 0; i < this.LanguagesCount(); i++) mainLangsList[i] = false;
				for (int i = 0; i < fTextLanguages.Length; i++) mainLangsList[fTextLanguages[i].Language] = true;

				for (int i = 0; i < sentencesCount; i++)
				{
					// Sentences assigned a language that was cut from the text list move to their
					// best-ranked candidate still in the list, or to -1.
					if ((fMainSentencesLanguage[i] >= 0) && (!mainLangsList[fMainSentencesLanguage[i]]))
					{
						fMainSentencesLanguage[i] = -1;
						if (fSentencesLanguages[i] != null)
						{
							for (int j = 0; j < fSentencesLanguages[i].Length; j++)
							{
								if (mainLangsList[fSentencesLanguages[i][j].Language])
								{
									fMainSentencesLanguage[i] = fSentencesLanguages[i][j].Language;
									break;
								}
							}
						}
					}
				}
				for (int i = 0; i < sentencesCount; i++)
				{
					if (fMainSentencesLanguage[i] < 0)
					{
						ProcessNonConfidentlySentence(i, true);
					}
				}
				// Reset because the recount adds to the existing weights.
				fTextLanguages = InitialWeightedLanguageArray();
				SortAndCutCommonLanguagesList(true);
			}
		}
		
		private WeightedLanguage[] CutArray(WeightedLanguage[] sourceArray, int cutLength)
		{
			WeightedLanguage[] result = new WeightedLanguage[cutLength];
			// Keeps the first cutLength items, that is, the heaviest ones.
			for (int i = cutLength - 1; i >= 0; i--) result[i] = sourceArray[i];
			return result;
		}

		/// <summary>
		/// True, if text confidently detected. 
		/// False, if some text areas in the middle of the text were not detected, or no text languages found.		
		/// </summary>
		public bool ConfidentlyDetected
		{
			get
			{
				return this.fConfidentlyDetected;
			}
		}
		
		/// <summary>
		/// True: the text can be detected incorrectly in point, when the algorithm can't find correct language
		/// False: the text with such part will be cancelled
		/// </summary>
		public bool StrictMode
		{
			get
			{
				return this.fStrictMode;
			}
			set
			{
				this.fStrictMode = value;
			}
		}

		/// <summary>
		/// Create deector from holders and strictMode
		/// </summary>
		/// <param name="holders"></param>
		public QwaLangDetector(IEnumerable<QwaHolder> holders, bool strictMode) : this(holders) { fStrictMode = strictMode; }

		/// <summary>
		/// Create detector from holders
		/// </summary>
		/// <param name="holders"></param>
		public QwaLangDetector(IEnumerable<QwaHolder> holders)
		{
			if (holders == null) throw new ArgumentNullException("holders");
			// This consumes one enumeration, and Qwa enumerates the holders again, so the sequence
			// must be re-enumerable. An empty sequence is rejected.
			if (!holders.GetEnumerator().MoveNext()) throw new ArgumentNullException("holders", "Must be at least one language detector");
			detector = new Qwa(holders);
		}

		/// <summary>
		/// Clear
		/// </summary>
		public void Clear()
		{			
			fConfidentlyDetected = false;
			fTextLanguages = null;
			fSentencesLanguages = null;
			fMainSentencesLanguage = null;
		}
		
		/// <summary>
		/// Return WeightedLanguage array
		/// </summary>
		/// <returns></returns>
		public WeightedLanguage[] GetTextLanguages()
		{
			// Null before the first PostprocessText and after Clear.
			return fTextLanguages;
		}
		
		private int GetTextLanguageID(int index)
		{
			return fTextLanguages[index].Language;
		}
		
		private long GetTextLanguageWeight(int index)
		{
			return fTextLanguages[index].Weight;
		}
		
		private int GetTextLanguagesCount()
		{
			return fTextLanguages.Length;
		}

		/// <summary>
		/// Return the most possible language of each sentence
		/// </summary>
		/// <returns></returns>
		public int[] GetSentencesLanguage()
		{
			return fMainSentencesLanguage;
		}

		/// <summary>
		/// Return the most possible language of a sentence with this index
		/// </summary>
		/// <param name="sentenceIndex"></param>
		/// <returns></returns>
		public int GetSentenceLanguage(int sentenceIndex)
		{
			return fMainSentencesLanguage[sentenceIndex];
		}

		/// <summary>
		/// Return sentences count
		/// </summary>
		/// <returns></returns>
		public int GetSentencesCount()
		{
			if (fMainSentencesLanguage != null) return fMainSentencesLanguage.Length;
			else return 0;
		}
	}
}
