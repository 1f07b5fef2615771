// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.DomainConnectionStringRule: the data source and database of the current domain.
using System.Threading;

namespace Lanlavik.Progiciel.ServiceModel
{
    public static class DomainConnectionStringRule
    {
        private static readonly AsyncLocal<string> _dataSource = new AsyncLocal<string>();
        private static readonly AsyncLocal<string> _dataBase = new AsyncLocal<string>();

        /// <summary>Data source of the current flow; empty keeps the one of the settings' connection string.</summary>
        public static string CurrentConnectDataSource => _dataSource.Value ?? string.Empty;

        /// <summary>Database of the current flow; empty keeps the one of the settings' connection string.</summary>
        public static string CurrentConnectDataBase => _dataBase.Value ?? string.Empty;

        public static void SetCurrentConnectDataSource(string dataSource) => _dataSource.Value = dataSource;

        public static void SetCurrentConnectDataBase(string dataBase) => _dataBase.Value = dataBase;
    }
}
