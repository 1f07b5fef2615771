namespace Lanlavik.PV.Shared;

/// <summary>
/// HttpRequestConstants Class
/// </summary>
public static class HttpRequestConstants
{
    /// <summary>
    /// InternalApiHttpClientName
    /// </summary>
    public static readonly string InternalApiHttpClientName = "internalApi";

    /// <summary>
    /// CallerDomainHeaderName
    /// </summary>
    public static readonly string CallerDomainHeaderName = "caller-domain";

    /// <summary>
    /// ExternalServicesDomainValue
    /// </summary>
    public static readonly string ExternalServicesDomainValue = "external-services";
}
