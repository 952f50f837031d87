using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace Iveonik.Parsing
{
	public class Lexeme : ILexeme
	{
		string _word;
		
		/// <summary>
		/// Holds -1 when the lexeme is built from the word alone, and can be changed after
		/// construction.
		/// </summary>
		int _stemIndex;
		public int StemIndex
		{
			get{return _stemIndex;}
			set{_stemIndex = value;}
		}

		#region Properties

		/// <summary> Слово. </summary>
		public virtual string Word
		{
			get{return _word;}
		}
		#endregion

		#region Constructors
		/// <summary> Инициализация слова </summary>
		public Lexeme(string word) : this(word, -1)
		{ }

		/// <summary> Создание новой лексемы и её инициализация
		/// словом и индексом корня </summary>
		public Lexeme(string word, int stemIndex)
		{
			_word = word;
			_stemIndex = stemIndex;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Always 1, matching the single element that Parts returns.
		/// </summary>
		public int CountParts
		{
			get { return 1; }
		}

		public IEnumerable<ILexeme> Parts
		{
			get
			{
				// A new one-element array holding this lexeme itself is built on every call.
				return new ILexeme[] { this };
			}
		}

		/// <summary> Преобразование текущего объекта в строку </summary>
		public override string ToString()
		{
			return Word;
		}
		#endregion
	}
}
