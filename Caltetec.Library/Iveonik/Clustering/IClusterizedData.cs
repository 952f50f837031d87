/*
 * Describes one data item after clustering: the item itself, the clusters it belongs to, and a
 * per-cluster weight and membership test.
 */
using Iveonik.Clustering;
using System.Collections.Generic;

namespace Iveonik.Clustering
{
    public interface IClusterizedData<TData,TCluster>
        where TCluster : ICluster
    {
        TData Data { get; }
        IEnumerable<TCluster> Clusters { get; }
        int ClusterCount { get; }

        double GetWeight(TCluster cluster);
        bool IsMemberOf(TCluster cluster);
    }
}
