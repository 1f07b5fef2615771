// Stand-in for the maker's framework class Lanlavik.Data.MWC.DomainLocation: where the database of a domain is.
namespace Lanlavik.Data.MWC
{
    public class DomainLocation
    {
        public int DomainId { get; set; }

        /// <summary>The domain's id under the name the user directory reads it by (the same value as DomainId).</summary>
        public int Id { get => DomainId; set => DomainId = value; }

        public string DataSource { get; set; }

        public string DataBaseName { get; set; }

        public string DataSetLabel { get; set; }

        /// <summary>The name the domain is shown under.</summary>
        public string Name { get; set; }

        /// <summary>A connection (not opened) to the domain's database, for the user (a new one at each read).</summary>
        public ConnectBase Connect => new ConnectBase(DataSource, DataBaseName, ConnectionType.User);

        /// <summary>Version of the domain's database.</summary>
        public string VersionBase { get; set; }
    }
}
