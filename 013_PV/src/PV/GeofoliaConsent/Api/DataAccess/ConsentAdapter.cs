/*
 * Wraps HTTP calls to the internal consent API behind IConsentAdapter: paged consent reads,
 * consent-status lookups, consent deletions and batched consent saves. Every method creates a
 * client from the same named factory entry and builds URLs from AppSettingsResourceUrl, falling
 * back to an empty base when a setting is null. Most failures come back as Result errors, but
 * GetConsentedAsync throws AdapterCallException. MergeConsentsAsync runs its steps in a fixed
 * order, deletions before additions, and splits large lists into chunks that it posts one after
 * another through MergeConsentPartsAsync.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.PV.GeofoliaConsent.Consents;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PV.GeofoliaConsent.Api.DataAccess;

internal sealed class ConsentAdapter : IConsentAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    private readonly ILogger<ConsentAdapter> _logger;

    public ConsentAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsResourceUrl = appSettingsResourceUrl;
        // The logger comes from the injected factory rather than from an injected
        // ILogger<ConsentAdapter>.
        _logger = loggerFactory.CreateLogger<ConsentAdapter>();
    }

    public async Task<Result<IPaginationOffset<ConsentDTO>>> GetConsentsAsync(ConsentInput consentInput, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var url = BuildUrl(consentInput);
        // The query string comes from BuildUrl. The outer await sends the GET and the inner await
        // lets HandleHttpResponse turn the response into a Result, with "ConsentDTO" as its label.
        var result = await (await httpClient.GetAsync(url, cancellationToken)).HandleHttpResponse<PaginationOffset<ConsentDTO>>("ConsentDTO", cancellationToken);

        if (!result.IsSuccess)
        {
            // Errors from the HTTP result are handed back as the method's Result, so the paged
            // value is dropped on failure.
            return result.Errors;
        }

        // Re-wraps the concrete PaginationOffset as its interface and keeps any warnings from the
        // HTTP result.
        return Result.Success<IPaginationOffset<ConsentDTO>>(result.Value, result.Warnings);
    }

    public async Task<Result<List<ConsentStatus>>> GetConsentedAsync(IEnumerable<Guid> contractIds, IEnumerable<string> conceptInstanceIds, int conceptId, CancellationToken cancellationToken)
    {
        // A null or empty id list on either side short-circuits to an empty success without any
        // HTTP call.
        if (contractIds == null || !contractIds.Any() || conceptInstanceIds == null || !conceptInstanceIds.Any())
        {
            return Result.Success(new List<ConsentStatus>());
        }

        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        // GetConsentsV3 is posted as-is, and a missing setting yields an empty relative URI.
        var uri = _appSettingsResourceUrl.Value.GetConsentsV3 ?? "";

        var request = new
        {
            contractIds,
            conceptId = conceptId.ToString(),
            conceptInstanceIds
        };

        var httpResponse = await httpClient.PostAsJsonAsync(uri, request, cancellationToken);
        var result = await httpResponse.HandleHttpResponse<List<ConsentStatus>>("ConsentStatus", cancellationToken);

        if (result.IsError)
        {
            // Unlike the other methods, a failed lookup throws rather than returning a failure.
            // Only the first error's type is passed on, and the message lists every contract id.
            throw new AdapterCallException($"Erreur lors de la recherche des consentements pour les contrats {string.Join(", ", contractIds)}", result.Errors[0].ErrorType.ToString());
        }

        return result;
    }

    /// <summary>
    /// Builds the GET URL for GetConsentsAsync from the Consents setting plus contractId,
    /// consentConceptId, page and limit query parameters, which AddQueryString URL-encodes.
    /// </summary>
    private string BuildUrl(ConsentInput consentInput)
    {
        var url = _appSettingsResourceUrl.Value.Consents ?? "";
        var dictionary = new Dictionary<string, string>
        {
            { "contractId", consentInput.ContractId.ToString() },
            { "consentConceptId", consentInput.ConsentConceptId },
            { "page", consentInput.Page.ToString() },
            { "limit", consentInput.Limit.ToString() }
        };

        // The null-forgiving operator only silences the nullable warning for the dictionary's
        // value type.
        return QueryHelpers.AddQueryString(url, dictionary!);
    }

    public async Task<Result<bool>> DeleteConsentsAsync(List<Guid> contractIds, CancellationToken cancellationToken)
    {
        // A null or empty list counts as success, so callers can pass it without checking.
        if (contractIds == null || contractIds.Count == 0)
        {
            return Result.Success(true);
        }

        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var baseUri = _appSettingsResourceUrl.Value.PartnerContractsV2 ?? "";

        try
        {
            // Contracts are deleted one at a time with DELETE {PartnerContractsV2}/{id}/consents.
            // The loop stops at the first non-success status, and contracts earlier in the list
            // have already been sent their delete by then.
            foreach (var contractId in contractIds)
            {
                var uri = $"{baseUri}/{contractId}/consents";
                var response = await httpClient.DeleteAsync(uri, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    return Result.Failure<bool>(Error.Failure($"Échec de la suppression du consentement {contractId} : {response.StatusCode}"));
                }
            }

            return Result.Success(true);
        }
        catch (Exception ex)
        {
            return Result.Failure<bool>(Error.Failure("Erreur lors de la suppression des consentements : " + ex.Message));
        }
    }

    public async Task<Result<bool>> DeleteConsentsListAsync(Guid contractId, int domainId, int conceptId, List<Guid> conceptInstanceIds, CancellationToken cancellationToken)
    {
        // Items go out in chunks of 1000. For example, 2500 ids make three posts of 1000, 1000 and
        // 500, driven by the loop below at i = 0, 1000 and 2000.
        var size = 1000;

        async Task<Result<bool>> ProcessInChunks(List<Guid> items, Func<List<Guid>, Task<Result<bool>>> action)
        {
            for (int i = 0; i < items.Count; i += size)
            {
                // Skip/Take re-enumerates the list from the start on each pass. The last batch is
                // shorter when Count is not a multiple of size.
                var batch = items.Skip(i).Take(size).ToList();

                var result = await action(batch);

                if (result.IsError)
                {
                    return result;
                }
            }

            return Result.Success(true);
        }

        // An empty list skips all calls and returns success. domainId is accepted but not used on
        // this path.
        if (conceptInstanceIds.Count > 0)
        {
            var deleteResult = await ProcessInChunks(conceptInstanceIds, async batch =>
            {
                return await DeleteConsentsPartsListAsync(contractId, domainId, conceptId, batch, cancellationToken);
            });

            if (deleteResult.IsError)
                return Result.Failure<bool>(Error.Failure("Le déconsentement des parcelles a échoué."));
        }

        return Result.Success(true);
    }

    public async Task<Result<bool>> DeleteConsentsPartsListAsync(Guid contractId, int domainId, int conceptId, List<Guid> conceptInstanceIds, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // This is a fixed relative path, so it is resolved against the named client's BaseAddress
        // rather than a configured resource URL.
        var uri = "api/consent/v3/delete-batch-consents";

        try
        {
            var body = new
            {
                contractId,
                conceptId = conceptId.ToString(),
                conceptInstanceIds
            };

            // camelCase naming plus omitting nulls means a null conceptInstanceIds is left out of
            // the body instead of being sent as null.
            var json = JsonSerializer.Serialize(body, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            });

            using var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(uri, content, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The failure message lists every id in the batch along with the status code. The
                // ?? [] guards the join against a null list.
                return Result.Failure<bool>(Error.Failure($"Échec de la suppression des consentements {string.Join(", ", conceptInstanceIds ?? [])} : {response.StatusCode}"));
            }

            return Result.Success(true);
        }
        catch (Exception ex)
        {
            return Result.Failure<bool>(Error.Failure("Erreur lors de la suppression des consentements : " + ex.Message));
        }
    }

    public async Task<Result<bool>> MergeConsentsAsync(Guid contractId,
                                                       ConsentDTO domainToAdd,
                                                       List<ConsentDTO> farmsToAdd,
                                                       List<ConsentDTO> fieldsToAdd,
                                                       List<ConsentDTO> farmsToDelete,
                                                       List<ConsentDTO> fieldsToDelete,
                                                       CancellationToken cancellationToken)
    {
        // Null and empty are not the same here: null?.Count == 0 is false, so the shortcut only
        // applies when all four lists are non-null and empty. Null lists are still skipped later
        // by the ?.Any() == true checks.
        if (domainToAdd == null
            && farmsToAdd?.Count == 0
            && fieldsToAdd?.Count == 0
            && farmsToDelete?.Count == 0
            && fieldsToDelete?.Count == 0)
            return Result.Success(true);

        // Merge chunks hold 10000 items. For example, 25000 fields produce posts of 10000, 10000
        // and 5000. The single Stopwatch is shared by every chunk loop in this call and restarted
        // for each batch.
        var size = 10000;
        var sw = new Stopwatch();

        // Runs action on each chunk in turn, logs each chunk's elapsed time, and returns the first
        // failing result without touching later chunks.
        async Task<Result<bool>> ProcessInChunks(List<ConsentDTO> items, Func<List<ConsentDTO>, Task<Result<bool>>> action)
        {
            for (int i = 0; i < items.Count; i += size)
            {
                var batch = items.Skip(i).Take(size).ToList();

                sw.Restart();
                var result = await action(batch);
                sw.Stop();

                _logger.LogInformation("JDX Batch completed in {ElapsedMs}ms", sw.ElapsedMilliseconds);

                if (result.IsError)
                {
                    return result;
                }
            }

            return Result.Success(true);
        }
        
        // Field deletions run first, then farm deletions, then the domain addition, then farm
        // additions, then field additions. Any failing step returns straight away, and this method
        // sends nothing to undo steps or batches that already went out.
        if (fieldsToDelete?.Any() == true)
        {
            _logger.LogInformation("JDX Starting batch processing. Total fieldsToDelete={Count}", fieldsToDelete.Count);

            var fetchResult = await ProcessInChunks(fieldsToDelete, async batch =>
            {
                // Deletions post an empty toAdd list and put the batch in toDelete.
                return await MergeConsentPartsAsync(contractId, [], batch, cancellationToken);
            }); 

            if (fetchResult.IsError)
                return Result.Failure<bool>(Error.Failure("Le déconsentement des parcelles a échoué. Sauvegarde annulée."));

        }

        if (farmsToDelete?.Any() == true)
        {
            _logger.LogInformation("JDX Starting batch processing. Total farmsToDelete={Count}", farmsToDelete.Count);

            var fetchResult = await ProcessInChunks(farmsToDelete, async batch =>
            {
                return await MergeConsentPartsAsync(contractId, [], batch, cancellationToken);
            }); 

            if (fetchResult.IsError)
                return Result.Failure<bool>(Error.Failure("Le déconsentement des exploitations a échoué. Sauvegarde annulée."));
        }

        if (domainToAdd != null)
        {
            // The domain is sent as a single-item toAdd list in one call, without chunking.
            var result = await MergeConsentPartsAsync(contractId,
                                         new List<ConsentDTO> { domainToAdd },
                                         new List<ConsentDTO>(),
                                         cancellationToken);

            if (result.IsError)
            {
                return Result.Failure<bool>(Error.Failure("Le consentement au domaine a échoué. Sauvegarde annulée."));
            }
        }

        if (farmsToAdd?.Any() == true)
        {
            _logger.LogInformation("JDX Starting batch processing. Total farmsToAdd={Count}", farmsToAdd.Count);

            var fetchResult = await ProcessInChunks(farmsToAdd, async batch =>
            {
                // Additions reverse the shape: the batch goes in toAdd and toDelete is empty.
                return await MergeConsentPartsAsync(contractId, batch, [], cancellationToken);
            }); 

            if (fetchResult.IsError)
                return Result.Failure<bool>(Error.Failure("Le consentement des exploitations a échoué. Sauvegarde annulée."));

        }

        if (fieldsToAdd?.Any() == true)
        {
            _logger.LogInformation("JDX Starting batch processing. Total fieldsToAdd={Count}", fieldsToAdd.Count);

            var fetchResult = await ProcessInChunks(fieldsToAdd, async batch =>
            {
                return await MergeConsentPartsAsync(contractId, batch, [], cancellationToken);
            }); 

            if (fetchResult.IsError)
                return Result.Failure<bool>(Error.Failure("Le consentement des parcelles a échoué. Sauvegarde annulée."));

        }

        return Result.Success(true);
    }

    /// <summary>
    /// Posts one {toAdd, toDelete} body to {PartnerContractsV2}/{contractId}/save-consents and maps
    /// a non-success status or any exception to a failed Result.
    /// </summary>
    private async Task<Result<bool>> MergeConsentPartsAsync(Guid contractId,
                                                    List<ConsentDTO> partToAdd,
                                                    List<ConsentDTO> partToDelete,
                                                    CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var baseUri = _appSettingsResourceUrl.Value.PartnerContractsV2 ?? "";
        var uri = $"{baseUri}/{contractId}/save-consents";

        // This only reads the thread-pool counts so they can be logged before each post. It has no
        // effect on the request.
        ThreadPool.GetAvailableThreads(out int workerThreads, out int completionPortThreads);
        _logger.LogInformation("JDX Threads available: {Worker} and threads IO available: {CompletionPort}", workerThreads, completionPortThreads);
        
        try
        {
            var body = new
            {
                toAdd = partToAdd,
                toDelete = partToDelete
            };

            // ConsentDTO properties are written in camelCase, and null properties are omitted from
            // the JSON.
            var json = JsonSerializer.Serialize(body, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            });

            using var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(uri, content, cancellationToken);
            
            if (!response.IsSuccessStatusCode)
            {
                return Result.Failure<bool>(Error.Failure($"Erreur lors de la sauvegarde du consentement pour le contrat {contractId} : {response.StatusCode}"));
            }

            return Result.Success(true);
        }
        catch (Exception ex)
        {
            return Result.Failure<bool>(Error.Failure("Erreur lors de la sauvegarde du consentement : " + ex.Message));
        }
    }
}
