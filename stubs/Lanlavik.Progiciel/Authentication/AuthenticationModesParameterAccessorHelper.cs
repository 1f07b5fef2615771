// Stand-in for the maker's framework class Lanlavik.Progiciel.Authentication.AuthenticationModesParameterAccessorHelper:
// the sign-in modes a domain accepts, read and written in the domain's parameters (kept here for the life of the process,
// by domain).
using System.Collections.Concurrent;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.Progiciel.Authentication
{
    public static class AuthenticationModesParameterAccessorHelper
    {
        private static readonly ConcurrentDictionary<int, AuthenticationModes> _modes = new ConcurrentDictionary<int, AuthenticationModes>();

        private static int CurrentDomainId => ServiceContext.Current?.DomainId ?? 0;

        /// <summary>The modes of the current domain (none set: the default value).</summary>
        public static BusinessResult<AuthenticationModes> GetAuthenticationModes()
        {
            _modes.TryGetValue(CurrentDomainId, out AuthenticationModes modes);
            return new BusinessResult<AuthenticationModes> { Value = modes };
        }

        public static BusinessResult SaveAuthenticationModes(AuthenticationModes modes)
        {
            _modes[CurrentDomainId] = modes;
            return new BusinessResult();
        }
    }
}
