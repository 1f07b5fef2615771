/*
 * Rebuilds the absolute base URL of the incoming request.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace Lanlavik.PV.Shared.Infrastructure.HttpRequests
{
    public static class HttpRequestExtensions
    {
        public static Uri BaseUrl(this HttpRequest httpRequest, bool includePathBase = true)
        {
            var uriBuilder = new UriBuilder(
                httpRequest.Scheme,
                httpRequest.Host.Host,
                httpRequest.Host.Port ?? -1,
                includePathBase ? $"{httpRequest.PathBase}/" : null);

            if (uriBuilder.Uri.IsDefaultPort)
            {
                uriBuilder.Port = -1;
            }

            return uriBuilder.Uri;
        }

    }

}
