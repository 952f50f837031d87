/*
 * Ties one document occurrence to the stem index its word received from the lexeme collection.
 */
namespace Iveonik.Parsing
{
    public class IndexEntry
    {
        public LexemeEntries.DocEntry Entry;
        public int StemIndex = -1;
        public IndexEntry(int index, LexemeEntries.DocEntry entry)
        {
            Entry = entry;
            StemIndex = index;
        }
    }
}
