/*
 * Holds one language's numeric id, its name, its symbol sets and a one-bit mask derived from the
 * id.
 */
namespace Ralrilor.NaturalTextParsing
{
	internal class LangData
	{
		protected byte fLangID;
		protected uint fMask;
		protected string fName;
		protected string fSymbols;
		protected string fUniqueSymbols;
		public LangData(int langID, string name)
		{
			this.fLangID = (byte)langID;
			// Sets the bit at position fLangID, so id 3 gives mask 8; for uint the shift count is
			// taken modulo 32.
			this.fMask = (uint)1 << fLangID;
			this.fName = name;
		}
		
		public byte LangID
		{
			get { return fLangID; }
		}
		public uint Mask { 
			get{ return fMask; }
		}

		public string Name
		{
			get { return fName; }
		}

		public string Symbols
		{
			get { return fSymbols; }
			set { fSymbols = value; }
		}

		public string UniqueSymbols
		{
			get { return fUniqueSymbols; }
			set { fUniqueSymbols = value; }
		}
	}
}
