/*
 * Fetches one page of fertilization decision-tool data for a set of fields by POSTing the field
 * ids as JSON to a configured endpoint. The URL is the configured base plus "/filters", with
 * paging and sorting added to it by the filter's own URL builder. An empty field-id list
 * short-circuits to an empty page without any HTTP call. Otherwise the response goes through the
 * shared HTTP response handler. Its errors are passed back unchanged, and its value is cast to the
 * pagination interface with its warnings kept.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Fertilizing;
using Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adaptateur pour accéder aux services de suivi de la fertilisation via HTTP.
/// </summary>
internal sealed class FertiPlotsDecisionToolDataAdapter : IInternalFertiPlotsDecisionToolDataAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<FertiPlotsDecisionToolDataAdapter> _logger;
    private readonly IOptions<AppSettingsFertilizingUrl> _appSettingsFertilizingUrl;
    
    public FertiPlotsDecisionToolDataAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsFertilizingUrl> appSettingsFertilizingUrl,
        ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        // The typed logger is built from the injected factory rather than injected directly.
        _logger = loggerFactory.CreateLogger<FertiPlotsDecisionToolDataAdapter>();
        _appSettingsFertilizingUrl = appSettingsFertilizingUrl;
    }
    
    public async Task<Result<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>> GetFertiPlotsDecisionToolDataAsync(
        FertiPlotsDecisionToolDataFilters filter,
        CancellationToken cancellationToken)
    {
        // A new client is created for each call and disposed when the method returns.
        using var httpClient = _internalHttpClient.CreateClient();

        var urlDeBase = _appSettingsFertilizingUrl.Value.FertilizingPlotsDecisionToolDataV2 + "/filters";

        // The paging and sorting parameters from the filter are added to the query string of the
        // base URL.
        var url = filter.BuildUrlPaginatedAndSorted(urlDeBase);

        // Si aucune parcelle (fieldIds vide), retourner un résultat vide directement
        // car l'API nécessite au moins un fieldId pour renvoyer des données
        if (filter.FieldIds?.Count == 0)
        {
            // The empty page is built from the requested Limit and Page, so the caller still gets
            // paging values matching its request.
            return Result.Success(
                (IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>)(PaginationOffset<GetFertiPlotsDecisionToolDataResponse>.CreateEmptyResults(
                    filter.Limit,
                    filter.Page)));
        }

        // This is also reached when FieldIds is null: null?.Count gives null, which is not equal
        // to 0, so the request is sent with a null FieldIds in the body.
        _logger.LogDebug("Appel POST FertiPlotsDecisionToolData API avec URL: {Url}", url);
        
        // Sérialiser explicitement pour éviter "Unsupported Media Type" avec certaines configurations HTTP
        var bodyJson = JsonSerializer.Serialize(
            new { FieldIds = filter.FieldIds },
            JsonSerializerOptions.Default);
        // With default options the anonymous property keeps its PascalCase name, giving a body of
        // the form {"FieldIds":[...]}. StringContent sets Content-Type to application/json with a
        // utf-8 charset.
        using var httpContent = new StringContent(bodyJson, Encoding.UTF8, "application/json");
        
        var response = await httpClient.PostAsync(url, httpContent, cancellationToken);
        
        // The handler deserializes into the concrete PaginationOffset type, and the string labels
        // the operation for it.
        var result = await response.HandleHttpResponse<PaginationOffset<GetFertiPlotsDecisionToolDataResponse>>("GetFertiPlotsDecisionToolData", cancellationToken);
        
        if (!result.IsSuccess)
        {
            // Only the errors are returned, converted implicitly to the method's Result type.
            return result.Errors;
        }
        
        // The concrete page is cast up to its interface, and the handler's warnings are carried
        // into the new Result.
        return Result.Success(
            (IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>)result.Value,
            result.Warnings);
    }
}
