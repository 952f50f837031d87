/*
 * Minimal cluster contract: it only exposes a read-only name.
 */
namespace Iveonik.Clustering
{
    public interface ICluster 
    {
        string Name { get; }
    }
}
