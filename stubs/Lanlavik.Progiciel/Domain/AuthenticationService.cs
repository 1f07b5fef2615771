// Stand-in for the maker's framework service Lanlavik.Progiciel.Domain.AuthenticationService (IAuthenticationService), which
// the framework's host serves beside the application's services: the secrets of a domain and an operation are generated
// at random and kept in this process, encrypted as the framework's stored secrets are (AESEncodingHelper, which
// AuthenticationHelper.DecryptSecret reads back); the server's service layer is this stand-in's Lanlavik.ServiceModel.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.ServiceModel;

namespace Lanlavik.Progiciel.Domain
{
    public class AuthenticationService : IAuthenticationService
    {
        private static readonly ConcurrentDictionary<(int DomainId, int OperationId), string> _secrets = new ConcurrentDictionary<(int DomainId, int OperationId), string>();

        public BusinessResult<string> GetSecret(int domainId, int operationId)
        {
            return new BusinessResult<string> { Value = _secrets.TryGetValue((domainId, operationId), out string secret) ? secret : string.Empty };
        }

        /// <summary>A new secret (32 random bytes in base64) replaces the one kept for the domain and operation.</summary>
        public BusinessResult<string> GenerateSecret(int domainId, RadicalApplication application, int operationId)
        {
            string secret = new AESEncodingHelper().EncryptToString(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            _secrets[(domainId, operationId)] = secret;
            return new BusinessResult<string> { Value = secret };
        }

        /// <summary>The revision of the service layer's library; it has no earlier revision, so it is also the last that
        /// broke compatibility.</summary>
        public ServerConfiguration GetServerConfiguration()
        {
            int revision = typeof(IServiceBase).Assembly.GetName().Version.Revision;
            return new ServerConfiguration { ServiceLayerRevision = revision, BreakingServiceLayerRevision = revision };
        }
    }
}
