namespace Iveonik.Hubble
{
    /// <summary>
    /// Creates the connector of the running Outlook (TypeID "$Outlook").
    /// </summary>
    public class OutlookConnectorsCreator : AbstractConnectorsCreator
    {
        public override string Name
        {
            // Same text as OutlookHubbleConnector.ProviderId.
            get { return "$Outlook"; }
        }

        public override AbstractHubbleConnector CreateConnector(string name, string connectionString)
        {
            return new OutlookHubbleConnector(name, connectionString);
        }
    }

    /// <summary>
    /// Connector of the mails of the running Outlook: once its data provider is connected to Outlook,
    /// a passive extractor walks the folders. Outlook's binding raises no change events: no active extractor.
    /// </summary>
    public class OutlookHubbleConnector : AbstractHubbleConnector
    {
        public const string ProviderId = "$Outlook";

        string _name;

        public OutlookHubbleConnector(string name, string connectionString)
            : base(name, connectionString)
        {
            _name = name;
            // Only the data provider is made here. Extractors come later, from the provider once
            // Outlook is connected.
            InitializeDataProvider();
        }

        public override string Name
        {
            get { return _name; }
        }

        public override AbstractShellFolder RootFolder
        {
            // A new shell folder on each read; the null folder stands for all of Outlook.
            // NameSpace is null until the provider has connected.
            get { return new OutlookShellFolder(DataProvider, ((OutlookDataProvider)DataProvider).NameSpace, null); }
        }

        public override void InitializeDataProvider()
        {
            DataProvider = new OutlookDataProvider(this);
        }

        public override void InitializeExtractors()
        {
            // Called by the data provider right after its name space is set.
            PassiveExtractor = new OutlookPassiveExtractor(DataProvider, ((OutlookDataProvider)DataProvider).NameSpace);
        }

        public override void DisableExtractors(bool all)
        {
            // Only a passive extractor exists, so with all false nothing is disabled.
            if (all)
            {
                PassiveExtractor = null;
            }
        }
    }
}
