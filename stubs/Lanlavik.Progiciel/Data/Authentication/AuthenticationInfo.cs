// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Authentication.AuthenticationInfo: who asks to be authenticated.
namespace Lanlavik.Progiciel.Data.Authentication
{
    public class AuthenticationInfo
    {
        public int DomainId { get; set; }

        public string UserLogin { get; set; }

        public string Password { get; set; }

        public string UserPass { get; set; }
    }
}
