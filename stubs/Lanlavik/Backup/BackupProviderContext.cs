// Stand-in for the maker's framework classes Lanlavik.BackupProviderContext and its restore arguments: what a restore
// runs with (whether it makes a new domain, and the connection of the database restored).
namespace Lanlavik
{
    public class BackupProviderContext
    {
        public RestoreArgs RestoreArgs { get; set; }
    }

    public class RestoreArgs
    {
        public bool RestoreNewDomain { get; set; }

        public ContextConnection ContextConnection { get; set; }
    }

    /// <summary>The database a restore writes: its name and server.</summary>
    public class ContextConnection
    {
        public string BaseName { get; set; }

        public string DataSource { get; set; }
    }
}
