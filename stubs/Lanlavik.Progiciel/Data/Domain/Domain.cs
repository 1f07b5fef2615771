// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.Domain: a customer domain of the user directory.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class Domain
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>Data-set label of the domain's database.</summary>
        public string DataSetLabel { get; set; }

        public string ClientId { get; set; }

        /// <summary>Version of the domain's database (major.minor.build).</summary>
        public string Version { get; set; }

        /// <summary>True when the application reads the domain's database version.</summary>
        public bool IsDomainVersionValid { get; set; }

        /// <summary>True when the database is newer than the application (the application is to be upgraded).</summary>
        public bool NeedUpgrade { get; set; }
    }
}
