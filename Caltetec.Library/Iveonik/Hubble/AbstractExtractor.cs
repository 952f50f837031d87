/*
 * Named base for extractors that keeps the data provider given at construction for derived classes
 * to read from.
 */
namespace Iveonik.Hubble
{
    public abstract class AbstractExtractor : INamed
    {
        protected AbstractDataProvider _dataProvider;

        public abstract string Name
        {
            get;
        }

        public AbstractExtractor(AbstractDataProvider dataProvider)
        {
            this._dataProvider = dataProvider;
        }
    }
}
