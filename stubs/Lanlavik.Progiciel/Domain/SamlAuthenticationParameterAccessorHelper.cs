// Stand-in for the maker's framework class Lanlavik.Progiciel.Domain.SamlAuthenticationParameterAccessorHelper: the SAML
// sign-in parameters of a domain, read and written in the domain's parameters (kept here for the life of the process).
using System.Collections.Concurrent;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Startup;

namespace Lanlavik.Progiciel.Domain
{
    public static class SamlAuthenticationParameterAccessorHelper
    {
        private static readonly ConcurrentDictionary<int, SamlAuthenticationParameter> _parameters = new ConcurrentDictionary<int, SamlAuthenticationParameter>();

        /// <summary>The parameters of the domain; null when none were set.</summary>
        public static BusinessResult<SamlAuthenticationParameter> GetSamlAuthenticationParameters(int domainId)
        {
            _parameters.TryGetValue(domainId, out SamlAuthenticationParameter parameter);
            return new BusinessResult<SamlAuthenticationParameter> { Value = parameter };
        }

        public static BusinessResult SetSamlAuthenticationParameters(SamlAuthenticationParameter parameter, int domainId)
        {
            _parameters[domainId] = parameter;
            return new BusinessResult();
        }
    }
}
