/*
 * Holds an item name with its bytes; Name can be reassigned, Data is set once, and ToString
 * returns the name.
 */
namespace Ralrilor.Digest
{
    class DataEntity:BaseResponse
    {
        public readonly byte[] Data;
        public string Name = "";
        public DataEntity(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
