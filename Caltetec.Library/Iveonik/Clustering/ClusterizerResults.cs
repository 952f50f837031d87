/*
 * Holds one clustering outcome: the clusters found and each data item with its memberships, both
 * kept in lists that start out empty.
 */
using System.Collections.Generic;

namespace Iveonik.Clustering
{
    public class ClusterizerResults<TData, TCluster>
    where TCluster : ICluster
    {
        private List<TCluster> _clusters = new List<TCluster>();
        private List<IClusterizedData<TData, TCluster>> _data = new List<IClusterizedData<TData, TCluster>>();

        /// <summary>
        /// Returns the live list, not a copy, so callers fill it directly.
        /// </summary>
        public IList<TCluster> Clusters { get { return _clusters; } }
        public IList<IClusterizedData<TData, TCluster>> Data { get { return _data; } }
    }
}
