// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Connect: a connection to the current domain's database.
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.Progiciel.Data
{
    public class Connect : ConnectBase
    {
        public Connect()
            : base(DomainConnectionStringRule.CurrentConnectDataSource, DomainConnectionStringRule.CurrentConnectDataBase, ConnectionType.User)
        {
        }

        /// <summary>A connection to the named database on the current data source.</summary>
        public Connect(string databaseName)
            : base(DomainConnectionStringRule.CurrentConnectDataSource, databaseName, ConnectionType.User)
        {
        }

        /// <summary>A connection to the current domain's database with the given rights.</summary>
        public Connect(ConnectionType connectionType)
            : base(DomainConnectionStringRule.CurrentConnectDataSource, DomainConnectionStringRule.CurrentConnectDataBase, connectionType)
        {
        }

        /// <summary>A new connection to the current domain's database, opened.</summary>
        public static Connect OpenNew()
        {
            var connect = new Connect();
            try
            {
                connect.Open();
            }
            catch
            {
                connect.Dispose();
                throw;
            }
            return connect;
        }
    }
}
