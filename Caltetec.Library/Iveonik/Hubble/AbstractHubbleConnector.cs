/*
 * Abstract named connector that bundles a data provider with passive and active extractors in
 * public fields, which stay null until set, plus a root shell folder.
 */
namespace Iveonik.Hubble
{
	public abstract class AbstractHubbleConnector : INamed
	{
		public AbstractDataProvider DataProvider;
		public AbstractPassiveExtractor PassiveExtractor;
		public AbstractActiveExtractor ActiveExtractor;

        public AbstractHubbleConnector(string name, string connectionString)
        {
        }

		public abstract AbstractShellFolder RootFolder
		{
			get;
		}

		public abstract string Name
		{
			get;
		}

		public abstract void InitializeExtractors();

		public abstract void InitializeDataProvider();

		public abstract void DisableExtractors(bool all);
	}
}
