/*
 * Extractor that is queried on demand, listing folders and raw documents under a given folder,
 * with RootFolder as the starting point.
 */
using System.Collections.Generic;

namespace Iveonik.Hubble
{
	public abstract class AbstractPassiveExtractor : AbstractExtractor
	{
		public AbstractPassiveExtractor(AbstractDataProvider dataProvider) : base(dataProvider)
		{
		}

		public abstract IList<string> GetFolders(string rootFolder);

		public abstract IList<RawDocument> GetFiles(string rootFolder);

        public abstract string RootFolder
        {
            get;
        }
	}
}
