/*
 * Reads incorporation delays from the configured IncorporationDelay resource URL over HTTP GET. It
 * can return either a list filtered by visibility or a single item addressed by id. Each method
 * creates and disposes its own client, sends the request, and turns the response into a Result
 * through the shared response handler. On failure it returns the handler's errors unchanged. Only
 * the list call treats 204 No Content specially, mapping it to an empty list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.IncorporationDelays;
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;

namespace PV.ExternalServices.Api.DataAccess;

internal class IncorporationDelaysAdapter : IInternalIncorporationDelaysAdapter
{
    private readonly ExternalServicesHttpClient.IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public IncorporationDelaysAdapter(
        ExternalServicesHttpClient.IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _internalHttpClient = internalHttpClient;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Récupère tous les délais d'incorporation.
    /// </summary>
    /// <param name="filter">Filtres de recherche.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Résultat contenant la liste des délais d'incorporation.</returns>
    public async Task<Result<IReadOnlyList<GetIncorporationDelayResponse>>> GetIncorporationDelaysAsync(GetIncorporationDelaysFilters filter, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // Visibility is written into the query string in its ToString form by interpolation,
        // giving base?visibility=<value>.
        var url = $"{_appSettingsResourceUrl.Value.IncorporationDelay}?visibility={filter.Visibility}";

        var response = await httpClient.GetAsync(url, cancellationToken);

        // This check runs before the generic handler. A 204 carries no body, so it is mapped here
        // to an empty list, which counts as a success rather than an error.
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            // The List converts implicitly to a successful Result of the read-only list type.
            return new List<GetIncorporationDelayResponse>();
        }

        var result = await response.HandleHttpResponse<IReadOnlyList<GetIncorporationDelayResponse>>("GetIncorporationDelays", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        // Only the value is rewrapped, so any warnings on result are not passed on to the caller.
        return Result.Success(result.Value);
    }

    /// <summary>
    /// Récupère un délai d'incorporation par son identifiant.
    /// </summary>
    /// <param name="id">Identifiant du délai d'incorporation.</param>
    /// <param name="cancellationToken">Token d'annulation.</param>
    /// <returns>Résultat contenant le délai d'incorporation.</returns>
    public async Task<Result<GetIncorporationDelayResponse>> GetIncorporationDelayByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // The Guid is appended as a path segment in its default hyphenated form.
        var url = $"{_appSettingsResourceUrl.Value.IncorporationDelay}/{id}";

        var response = await httpClient.GetAsync(url, cancellationToken);

        // There is no 204 check here, so every status, including No Content, is left to the
        // handler to interpret.
        var result = await response.HandleHttpResponse<GetIncorporationDelayResponse>("GetIncorporationDelayById", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        return Result.Success(result.Value);
    }
}
