// Stand-in for the maker's framework contract Lanlavik.Progiciel.Domain.IAuthenticationService: the secrets the
// authentication service keeps for a domain and an operation (shared with a partner application), read or generated, and
// what the server tells of itself.
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Domain
{
    public interface IAuthenticationService
    {
        /// <summary>The secret stored for the domain and operation, encrypted (empty when none is stored).</summary>
        BusinessResult<string> GetSecret(int domainId, int operationId);

        /// <summary>Generates and stores a new secret for the domain, application and operation; gives it encrypted.</summary>
        BusinessResult<string> GenerateSecret(int domainId, RadicalApplication application, int operationId);

        /// <summary>What the server tells of itself: the revisions of its service layer.</summary>
        ServerConfiguration GetServerConfiguration();
    }
}
