// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.InProcessAuthenticationContextInfo: who signs in
// inside the server's process (client, domain and data set).
namespace Lanlavik.Progiciel.Startup
{
    public class InProcessAuthenticationContextInfo
    {
        public string ClientId { get; set; }

        public int DomainId { get; set; }

        public string DatasetLabel { get; set; }
    }
}
