// Stand-in for the maker's framework class Lanlavik.Data.ApplicationDescription: the application
// starting (name, version and the database versions it runs on).
namespace Lanlavik.Data
{
    public class ApplicationDescription
    {
        public string Name { get; set; }

        /// <summary>The name the application's domains are registered under: its name.</summary>
        public string ApplicationName
        {
            get => Name;
            set => Name = value;
        }

        public string Version { get; set; }

        /// <summary>The version of the mobile synchronisation the application speaks.</summary>
        public string MobileSynchroVersion { get; set; }

        public string VersionBaseMin { get; set; }

        public string VersionBaseMax { get; set; }
    }
}
