/*
 * Reads incorporation modes over HTTP GET from the IncorporationMode URL in the resource settings.
 * It returns either all modes matching a visibility value or one mode looked up by its Guid. Both
 * methods use a fresh client per call and pass the response through the shared handler, which
 * produces the Result. Failures come back as that handler's errors. A 204 No Content is turned
 * into an empty list, but only by the list method.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.IncorporationModes;
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;

namespace PV.ExternalServices.Api.DataAccess;

internal class IncorporationModesAdapter : IInternalIncorporationModesAdapter
{
    private readonly ExternalServicesHttpClient.IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public IncorporationModesAdapter(
        ExternalServicesHttpClient.IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _internalHttpClient = internalHttpClient;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Récupère tous les modes d'incorporation.
    /// </summary>
    /// <param name="filter">Filtres de recherche.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Résultat contenant la liste des modes d'incorporation.</returns>
    public async Task<Result<IReadOnlyList<GetIncorporationModeResponse>>> GetIncorporationModesAsync(GetIncorporationModesFilters filter, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // The visibility filter becomes a single query parameter, written through string
        // interpolation of its ToString value.
        var url = $"{_appSettingsResourceUrl.Value.IncorporationMode}?visibility={filter.Visibility}";

        var response = await httpClient.GetAsync(url, cancellationToken);

        // A 204 is intercepted before the handler and treated as "no modes". Because it has no
        // body, this yields an empty list as a successful result.
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            return new List<GetIncorporationModeResponse>();
        }

        var result = await response.HandleHttpResponse<IReadOnlyList<GetIncorporationModeResponse>>("GetIncorporationModes", cancellationToken);
        if (!result.IsSuccess)
        {
            // The errors convert implicitly into a failed Result for the caller.
            return result.Errors;
        }

        // A new success Result is built from the value alone, so handler warnings are dropped at
        // this point.
        return Result.Success(result.Value);
    }

    /// <summary>
    /// Récupère un mode d'incorporation par son identifiant.
    /// </summary>
    /// <param name="id">Identifiant du mode d'incorporation.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Résultat contenant le mode d'incorporation.</returns>
    public async Task<Result<GetIncorporationModeResponse>> GetIncorporationModeByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // The id becomes the last path segment, so the request targets IncorporationMode/{id}.
        var url = $"{_appSettingsResourceUrl.Value.IncorporationMode}/{id}";

        var response = await httpClient.GetAsync(url, cancellationToken);

        // Unlike the list call, No Content is not special-cased here; the handler decides what any
        // status means.
        var result = await response.HandleHttpResponse<GetIncorporationModeResponse>("GetIncorporationModeById", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        return Result.Success(result.Value);
    }
}
