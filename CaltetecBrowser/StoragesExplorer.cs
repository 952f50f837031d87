using System;
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Finds the data provider of a document's storage by the scheme of its index uri
    /// and asks it what to display for the document.
    /// </summary>
    public class StoragesExplorer
    {
        private static readonly StoragesExplorer _instance = new StoragesExplorer();

        private readonly AbstractConnectorsCreator[] _creators = new AbstractConnectorsCreator[]
        {
            new FileSystemConnectorsCreator()
        };

        private readonly Dictionary<string, AbstractDataProvider> _providers = new Dictionary<string, AbstractDataProvider>();

        public static StoragesExplorer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Name, extension and icon of the document, or null when no provider knows its storage.
        /// </summary>
        public DisplayInformation GetInfoToDisplay(MetaInformation info)
        {
            // Only uris with a scheme separator get a provider lookup; anything else has nothing
            // to display.
            if (info == null || info.StorageUri == null || !info.StorageUri.Contains("://"))
            {
                return null;
            }
            AbstractDataProvider provider = GetDataProvider(UriesComposer.GetScheme(info.StorageUri));
            return provider == null ? null : provider.GetDisplayInformation(info);
        }

        private AbstractDataProvider GetDataProvider(string scheme)
        {
            lock (_providers)
            {
                AbstractDataProvider provider;
                // Unknown schemes are cached as null too, so creators are asked only once per
                // scheme. The lock keeps concurrent callers from creating two providers.
                if (!_providers.TryGetValue(scheme, out provider))
                {
                    foreach (AbstractConnectorsCreator creator in _creators)
                    {
                        // The scheme match is exact and case-sensitive; if several creators
                        // matched, the last one wins.
                        if (creator.Name.Equals(scheme))
                        {
                            provider = creator.CreateConnector(scheme, string.Empty).DataProvider;
                        }
                    }
                    _providers[scheme] = provider;
                }
                return provider;
            }
        }
    }
}
