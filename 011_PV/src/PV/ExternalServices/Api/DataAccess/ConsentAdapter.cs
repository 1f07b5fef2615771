/*
 * Wraps the consent service's HTTP endpoints and a local consent data access behind one adapter.
 * The HTTP methods each take a fresh client from the named internal factory, build a URL from a
 * base address in the consent URL settings and turn the response into a Result. GetConsents reads
 * a first page and, when the total exceeds one page, hands the remaining pages to
 * FetchAllConsentPagesAsync. That method requests them in parallel, at most six at a time, and
 * merges items and warnings into shared concurrent bags. The company and farm-group lookups make
 * no HTTP call and wrap the data access results in completed tasks.
 */
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Consent;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adaptateur pour les consentements.
/// Appels inter-API - HTTPClient.
/// </summary>
/// <remarks>
/// Classe interne au service.
/// </remarks>
internal class ConsentAdapter : IConsentAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Holds the base addresses for the partner-contract, consent and domain-ownership endpoints,
    /// which are read through Value on each call.
    /// </summary>
    private readonly IOptions<AppSettingsConsentUrl> _appSettingsConsentUrl;
    private readonly IConsentDataAccess _consentDataAccess;

    public ConsentAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsConsentUrl> appSettingsConsentUrl, IConsentDataAccess consentDataAccess)
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsConsentUrl = appSettingsConsentUrl;
        _consentDataAccess = consentDataAccess;
    }

    /// <summary>
    ///  Check la validity
    /// </summary>
    /// <param name="contractId"> Contract ID</param>
    /// <param name="concept">Concept du consentement</param>
    /// <param name="actionCode">Consentement</param>
    public async Task<Result<bool>> GetConceptActionValidity(Guid contractId, Lanlavik.PV.Shared.Enums.Concept concept, string actionCode, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // The concept is sent by its integer value and the action code is appended as given; the
        // client helper reads the body as a bool or as errors.
        var url = $"{_appSettingsConsentUrl.Value.PartnerContractsV2}/{contractId}/concept-action-validity?conceptId={(int)concept}&actionCode={actionCode}";
        return await httpClient.GetJsonWithResultOrErrorsAsync<bool>(url); 
    }

    public async Task<Result<ContractValidityWebDTO>> GetPartnerContractsValidity(Guid contractId, Guid partnerId, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // Unlike the concept-action check, this uses the PartnerContracts base rather than
        // PartnerContractsV2.
        var url = $"{_appSettingsConsentUrl.Value.PartnerContracts}/{contractId}/validity?partnerId={partnerId.ToString()}";
        var result = await httpClient.GetAsync(url, cancellationToken);
        return await result.HandleHttpResponse<ContractValidityWebDTO>("GetPartnerContractValidity", cancellationToken);
    }

    public async Task<Result<IReadOnlyCollection<ConsentWebDTO>>> GetConsents(Guid contractId, ConsentConcept consentConcept, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // These Accept-Encoding values go on the client's default headers, so the parallel page
        // requests that reuse this client send them too.
        httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
        httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
        // A missing Consents setting becomes an empty string, so the URL then starts at the query
        // string.
        var baseUrl = _appSettingsConsentUrl.Value.Consents ?? "";
        var url = $"{baseUrl}?consentConceptId={(int)consentConcept}&contractId={contractId.ToString()}";
        // The first request carries no Page parameter, so the server's default page is taken as
        // page one.
        var firstPageResultWrapper = await (await httpClient.GetAsync(url, cancellationToken)).HandleHttpResponse<PaginationOffset<ConsentWebDTO>>("GetConsents", cancellationToken);

        if (firstPageResultWrapper.IsError)
        {
            return firstPageResultWrapper.Errors;
        }

        var firstPage = firstPageResultWrapper.Value;
        // S'il n'y a qu'une seule page, on retourne directement les résultats.
        if (firstPage.Total <= firstPage.Limit)
        {
            return Result.Success<IReadOnlyCollection<ConsentWebDTO>>(firstPage.Results, firstPageResultWrapper.Warnings);
        }

        // The bags are seeded with page one's items and warnings and then filled concurrently by
        // the page tasks, so the final order does not follow page order.
        var resultsList = new ConcurrentBag<ConsentWebDTO>(firstPage.Results);
        var warningsList = firstPageResultWrapper.Warnings is not null && firstPageResultWrapper.Warnings.Count > 0
            ? new ConcurrentBag<Warning>(firstPageResultWrapper.Warnings)
            : new ConcurrentBag<Warning>();

        // Parallèle de tous les appels de page de 2 à totalPages (maximum 6 en même temps)
        var eventParams = new TraceEventParameters();
        eventParams.SetProperty("ContractId ", $"{contractId}");
        eventParams.SetProperty("ConsentConcept ", consentConcept.ToString());
        // The event is tracked once for each call that needs more than one page, with the contract
        // and concept as properties.
        Trace.TrackEvent($"Dépassement du seuil de 10 000 consentement chargés par l'outillage", eventParams);
        // Worked example: Total 25,001 with Limit 10,000 gives ceiling(2.5001) = 3, so pages 2 and
        // 3 are fetched.
        var totalPages = (int)Math.Ceiling((double)firstPage.Total / firstPage.Limit);
        return await FetchAllConsentPagesAsync(totalPages, httpClient, _appSettingsConsentUrl.Value.Consents, contractId, consentConcept, resultsList, warningsList, cancellationToken);
    }

    private async Task<Result<PaginationOffset<ConsentWebDTO>>> FetchConsentPageAsync(HttpClient httpClient, string baseUrl, Guid contractId, Lanlavik.PV.ExternalServices.ConsentConcept consentConcept, int page, CancellationToken cancellationToken)
    {
        // The same filter as the first request, plus an explicit Page number.
        var url = $"{baseUrl}?consentConceptId={(int)consentConcept}&contractId={contractId}&Page={page}";
        var response = await httpClient.GetAsync(url, cancellationToken);
        return await response.HandleHttpResponse<PaginationOffset<ConsentWebDTO>>("GetConsents", cancellationToken);
    }

    private async Task<Result<IReadOnlyCollection<ConsentWebDTO>>> FetchAllConsentPagesAsync(int totalPages, HttpClient httpClient, string baseUrl, Guid contractId, Lanlavik.PV.ExternalServices.ConsentConcept consentConcept,
        ConcurrentBag<ConsentWebDTO> results, ConcurrentBag<Warning> warnings, CancellationToken cancellationToken)
    {
        // Shared by all page tasks; a non-empty bag marks the whole fetch as failed.
        var errors = new ConcurrentBag<Error>();
        var tasks = new List<Task>();
        // A slot is taken in the loop before each task starts and released in the task's finally,
        // so the loop waits whenever six pages are in flight.
        using var semaphore = new SemaphoreSlim(6); 
        // The linked source is cancelled either by the caller or by the first failing page, and
        // its token is shared by the loop, Task.Run and every request.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var token = cts.Token;

        for (int page = 2; page <= totalPages; page++)
        {
            // After a cancellation caused by a failing page this wait stops the loop, so the
            // failure result is returned.
            try
            {
                await semaphore.WaitAsync(token);
            }
            catch (OperationCanceledException) when (!errors.IsEmpty)
            {
                break;
            }

            // Covers a cancellation that lands right after a slot was acquired. When the caller
            // cancels and no page has failed, the exception from WaitAsync is not caught and
            // leaves the method.
            if (token.IsCancellationRequested)
                break;

            // A for loop has a single page variable across iterations, so the lambda needs its own
            // copy.
            var currentPage = page;
            var task = Task.Run(async () =>
            {
                try
                {
                    var pageResult = await FetchConsentPageAsync(httpClient, baseUrl, contractId, consentConcept, currentPage, token);
                    if (pageResult.IsError)
                    {
                        foreach (var error in pageResult.Errors)
                            errors.Add(error);
                        // Cancelling stops new pages from starting and aborts requests still in
                        // flight.
                        cts.Cancel();
                        return;
                    }

                    foreach (var item in pageResult.Value.Results)
                        results.Add(item);

                    if (pageResult.Warnings != null && pageResult.Warnings.Count > 0)
                    {
                        foreach (var warning in pageResult.Warnings)
                            warnings.Add(warning);
                    }
                }
                finally
                {
                    // Runs on error and exception paths too, so a failed page never keeps a slot.
                    semaphore.Release();
                }
            }, token);

            tasks.Add(task);
        }

        try
        {
            // Cancelled tasks make WhenAll throw OperationCanceledException. It is swallowed only
            // when a page failed; any other exception propagates.
            await Task.WhenAll(tasks);
        }
        catch (OperationCanceledException) when (!errors.IsEmpty)
        {
        }
        if (!errors.IsEmpty)
        {
            // Only one error is returned, and because the bag is unordered, which one is not
            // defined when several pages fail.
            return Result.Failure<IReadOnlyCollection<ConsentWebDTO>>(errors.First());
        }
        return Result.Success<IReadOnlyCollection<ConsentWebDTO>>(results, warnings.ToList());
    }

    public Task<Result<List<Guid>>> GetCompaniesFromDomains(List<int> domainIdsForCompany, CancellationToken cancellationToken)
    {
        // Runs synchronously on the calling thread, and the token is not used.
        var companiesIds = _consentDataAccess.GetCompaniesFromDomains(domainIdsForCompany);
        return Task.FromResult(Result.Success(companiesIds));
    }

    public Task<Result<List<Guid>>> GetCompaniesFromFarms(List<Guid> farmIdsForCompany, CancellationToken cancellationToken)
    {
        var companiesIds = _consentDataAccess.GetCompaniesFromFarms(farmIdsForCompany);
        return Task.FromResult(Result.Success(companiesIds));
    }

    public Task<Result<List<Guid>>> GetFarmGroupsFromFarms(List<Guid> farmIdsForFarmGroup, CancellationToken cancellationToken)
    {
        // Despite the variable name, this holds the farm-group IDs returned for the given farms.
        var companiesIds = _consentDataAccess.GetFarmGroupsFromFarms(farmIdsForFarmGroup);
        return Task.FromResult(Result.Success(companiesIds));
    }

    /// <summary>
    /// Vérifie si un partenaire possède un domaine donné (sa propre exploitation).
    /// </summary>
    public async Task<Result<bool>> IsPartnerOwnedDomainAsync(Guid partnerId, int domainId, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // The domain is sent as ownershipDomainId.
        var url = $"{_appSettingsConsentUrl.Value.PartnerDomainOwnership}?partnerId={partnerId}&ownershipDomainId={domainId}";
        var response = await httpClient.GetAsync(url, cancellationToken);
        // An error response is turned into an error result; otherwise the body is read as a bool.
        if (!response.IsSuccessStatusCode)
            return await HttpResponseExtensions.GetErrorMessageFromResponse(response);
        // The response body is read as a single JSON boolean and converted implicitly to a
        // successful Result.
        var result = await response.Content.ReadFromJsonAsync<bool>();
        return result;
    }
}
