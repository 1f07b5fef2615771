using System;
using System.Net.Http;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>What a side (the server's services or the client) gives to the calls of the internal APIs:
    /// the address of each API and the caller's authentication.</summary>
    public interface IHttpRequestHelper
    {
        /// <summary>The base address of the API named by its settings key (for example "ACL:AuthenticatedUser").</summary>
        Uri GetApiUrl(string apiUrlKey);

        /// <summary>Adds the caller's authentication to the request.</summary>
        void Authorize(HttpRequestMessage request);
    }
}
