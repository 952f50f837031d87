/*
 * A paragraph fragment over an owner's text, keeping its sentences in order; Document fills them
 * when reading structure XML.
 */
using System.Collections.Generic;

namespace Ralrilor.Digest
{
	public class Paragraph : Fragment
	{
		public Paragraph()
			: base()
		{
		}

		public Paragraph(ITextSource owner, int start, int length)
			: base(owner, start, length)
		{
		}

		private List<Sentence> sentences = new List<Sentence>();
		public List<Sentence> Sentences
		{
			get { return this.sentences; }
		}
	}
}
