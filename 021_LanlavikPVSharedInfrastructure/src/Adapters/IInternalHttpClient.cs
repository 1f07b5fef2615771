/*
 * Declares one method returning an HttpClient for a numeric domain id.
 */
using System.Net.Http;

namespace Lanlavik.PV.Shared.Infrastructure.Adapters;

public interface IInternalHttpClient
{
    HttpClient CreateHttpClient(int domainId);
}
