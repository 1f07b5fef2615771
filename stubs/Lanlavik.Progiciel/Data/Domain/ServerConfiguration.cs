// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.ServerConfiguration: what the authentication
// service tells of the server it runs on (the revisions of its service layer).
namespace Lanlavik.Progiciel.Data.Domain
{
    public class ServerConfiguration
    {
        /// <summary>The revision of the server's service layer.</summary>
        public int ServiceLayerRevision { get; set; }

        /// <summary>The last revision of the service layer that broke compatibility with older clients.</summary>
        public int BreakingServiceLayerRevision { get; set; }
    }
}
