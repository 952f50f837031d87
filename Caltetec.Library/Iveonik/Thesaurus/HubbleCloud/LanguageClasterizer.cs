/*
 * Groups the lexemes of a HubbleCloudCalculator.Result, query items first and then related ones,
 * into one cluster per language; a null language is treated as the invariant culture. Clusterize
 * creates each Cluster the first time its culture appears, so Clusters keeps first-seen order.
 * Every lexeme gets one ClusterizedData that belongs wholly to its single cluster.
 */
using System.Collections.Generic;
using System.Globalization;

using Iveonik.Clustering;

namespace Iveonik.Thesaurus.HubbleCloud
{
	public class LanguageClasterizer : IClusterizer<LexemeMeta, LanguageClasterizer.Cluster, HubbleCloudCalculator.Result>
	{
		public ClusterizerResults<LexemeMeta, Cluster> Clusterize(HubbleCloudCalculator.Result data)
		{
			Dictionary<CultureInfo, Cluster> clusters = new Dictionary<CultureInfo, Cluster>();
			ClusterizerResults<LexemeMeta, Cluster> results = new ClusterizerResults<LexemeMeta, Cluster>();
			foreach (var item in data)
			{
				CultureInfo culture = item.Info.Language;
				if (culture == null)
					culture = CultureInfo.InvariantCulture;
				Cluster cluster;
				clusters.TryGetValue(culture, out cluster);
				if (cluster == null)
				{
					cluster = new Cluster(culture);
					results.Clusters.Add(cluster);
					clusters.Add(culture, cluster);
				}
				cluster.Members.Add(item);

				results.Data.Add(new ClusterizedData(item, cluster));
			}
			return results;
		}

		public class ClusterizedData : IClusterizedData<LexemeMeta, Cluster>
		{
			private LexemeMeta _lexeme;
			/// <summary>
			/// Builds a new Cluster for the lexeme's language, separate from any cluster Clusterize
			/// made.
			/// </summary>
			public ClusterizedData(LexemeMeta lexeme)
				: this(lexeme, new Cluster(lexeme.Info.Language))
			{
			}

			public ClusterizedData(LexemeMeta lexeme, Cluster cluster)
			{
				_lexeme = lexeme;
				_clusters[0] = cluster;
			}

			#region IClusterizedData<LexemeMeta,Cluster> Members

			public LexemeMeta Data
			{
				get { return _lexeme; }
			}

			private Cluster[] _clusters = new Cluster[1];
			public IEnumerable<Cluster> Clusters
			{
				get { return _clusters; }
			}

			public int ClusterCount
			{
				get { return 1; }
			}

			/// <summary>
			/// Cluster does not overload ==, so this method and IsMemberOf compare by reference and
			/// give 1 or 0, whereas Equals treats clusters with the same Name as equal.
			/// </summary>
			public double GetWeight(Cluster cluster)
			{
				return _clusters[0] == cluster ? 1 : 0;
			}

			public bool IsMemberOf(Cluster cluster)
			{
				if (_clusters[0] != cluster)
					return false;
				return true;
			}

			#endregion
		}

		public class Cluster : ICluster
		{
			#region ICluster Members

			public CultureInfo _language;
			public CultureInfo Language
			{
				get { return _language; }
			}
			public string Name
			{
				get { return _language.Name; }
			}

			/// <summary>
			/// Clusters with the same language name are equal. A null _language makes Name and
			/// GetHashCode throw.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj != null && obj is ICluster && (obj as ICluster).Name == this.Name;
			}

			public override int GetHashCode()
			{
				return _language.GetHashCode();
			}

			public List<LexemeMeta> _members = new List<LexemeMeta>();
			public List<LexemeMeta> Members
			{
				get { return _members; }
			}

			#endregion

			public Cluster(CultureInfo language)
			{
				_language = language;
			}
		}
	}
}
