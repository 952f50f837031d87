/*
 * Contract for objects that write themselves to a given stream.
 */
namespace Ralrilor.Classifier
{
    public interface IStreamSerializable
    {
        void Save(System.IO.Stream stream);
    }
}
