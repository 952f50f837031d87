/*
 * Abstract named factory that builds a connector from a name and a connection string.
 */
namespace Iveonik.Hubble
{
    public abstract class AbstractConnectorsCreator : INamed
    {
        public abstract string Name
        {
            get;
        }

        public abstract AbstractHubbleConnector CreateConnector(string name, string connectionString);
    }
}
