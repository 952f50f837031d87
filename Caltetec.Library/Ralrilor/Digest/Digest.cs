/*
 * Holds a document's summary as an ordered, mutable list of text sources.
 */
using System.Collections.Generic;

namespace Ralrilor.Digest
{
	public class Digest
	{
		internal List<ITextSource> sentences = new List<ITextSource>();
		public Digest() { }

		public List<ITextSource> Sentences
		{
			get
			{
				return sentences;
			}
		}
	}
}
