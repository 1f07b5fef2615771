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
    }
}
