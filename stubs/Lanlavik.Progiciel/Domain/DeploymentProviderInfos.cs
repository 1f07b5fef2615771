// Stand-in for the maker's framework class Lanlavik.Progiciel.Domain.DeploymentProviderInfos and its two parts: what a
// deployment provider gives of the application (name, version, hosted or not) and of its setup (remote services, the
// revisions of the server's service layer).
namespace Lanlavik.Progiciel.Domain
{
    public class DeploymentProviderInfos
    {
        public DeploymentApplicationInfos ApplicationInfos { get; set; }

        public DeploymentSetupInfos SetupInfos { get; set; }
    }

    public class DeploymentApplicationInfos
    {
        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>The application runs hosted (its services on a server).</summary>
        public bool IsHosted { get; set; }
    }

    public class DeploymentSetupInfos
    {
        /// <summary>The services are reached remotely, not in process.</summary>
        public bool IsUsingRemoteServices { get; set; }

        /// <summary>The revision of the server's service layer.</summary>
        public int ServerServicesRevision { get; set; }

        /// <summary>The last revision of the server's service layer that broke compatibility with older clients.</summary>
        public int ServerLastCompatibilityBreakingServicesRevision { get; set; }
    }
}
