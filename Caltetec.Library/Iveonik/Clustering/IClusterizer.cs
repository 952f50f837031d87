/*
 * Contract for a clustering algorithm: it takes any enumerable container of items and returns the
 * clusters with each item's memberships.
 */
using System.Collections.Generic;

namespace Iveonik.Clustering
{
    public interface IClusterizer<TData,TCluster,TDataContainer>
        where TDataContainer: IEnumerable<TData>
        where TCluster : ICluster
    {
        ClusterizerResults<TData, TCluster> Clusterize(TDataContainer data);
    }
}
