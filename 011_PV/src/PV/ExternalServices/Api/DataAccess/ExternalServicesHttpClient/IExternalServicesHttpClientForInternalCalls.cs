namespace PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

/// <summary>
/// Creates the HTTP clients the adapters use for their calls to the other PV services: the shared
/// internal client, marked as coming from the external services.
/// </summary>
public interface IExternalServicesHttpClientForInternalCalls
{
    /// <summary>
    /// Creates a client for one call; the caller disposes it.
    /// </summary>
    HttpClient CreateClient();
}
