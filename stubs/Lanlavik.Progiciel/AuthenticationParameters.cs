// Stand-in for the maker's framework class Lanlavik.Progiciel.AuthenticationParameters: the user's authentication
// settings; its Startup section holds the Lanlavik domain the user signed in to and the label of that domain's
// referential data set. Kept in memory for the session (none until the sign-in sets them).
namespace Lanlavik.Progiciel
{
    public class AuthenticationParameters
    {
        public static AuthenticationParameters Default { get; } = new AuthenticationParameters();

        public StartupAuthenticationParameters Startup { get; } = new StartupAuthenticationParameters();
    }

    /// <summary>The startup section of the authentication settings.</summary>
    public class StartupAuthenticationParameters
    {
        /// <summary>The Lanlavik domain the user signed in to, null before any sign-in.</summary>
        public int? UserDomainId { get; set; }

        /// <summary>The label of the referential data set of the user's domain.</summary>
        public string UserDomainDataSetLabel { get; set; }
    }
}
