/*
 * Reads fields from the internal resources API over HTTP. GetFieldsAsync checks its arguments and
 * posts the filters as a JSON body to the fields filter endpoint for a single page. It turns a bad
 * status or any exception into a failed Result. GetAllFieldsAsync calls it page by page with a
 * large page size and joins the pages into one list. Both share only the injected HTTP client
 * factory and the resource URL settings.
 */
using System.Net.Http.Json;
using Lanlavik;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Options;

namespace PV.GeofoliaConsent.Api.DataAccess;

internal sealed class FieldAdapter : IFieldAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public FieldAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Page numbers start at 1 and farmIds must hold at least one id. cropIds and cropFilter are
    /// passed through without checks.
    /// </summary>
    public async Task<Result<IPaginationOffset<Field>>> GetFieldsAsync(
        int page, 
        int limit, 
        Guid harvestYearId,
        List<Guid> farmIds,
        List<Guid> cropIds,
        CropFilter cropFilter,
        CancellationToken cancellationToken)
    {
        try
        {
            // Validations
            if (page <= 0)
                return Result.Failure<IPaginationOffset<Field>>(Error.Validation("page", "page must be greater than 0."));

            if (limit <= 0)
                return Result.Failure<IPaginationOffset<Field>>(Error.Validation("limit", "limit must be greater than 0."));

            if (harvestYearId.IsNullOrEmpty())
                return Result.Failure<IPaginationOffset<Field>>(Error.Validation("harvestYearId", "harvestYearId must not be null or empty."));
            
            if (farmIds == null || farmIds.Count == 0)
                return Result.Failure<IPaginationOffset<Field>>(Error.Validation("farmIds", "farmIds must not be null or empty."));

            // Ordering by farm name and then field name gives every page request the same order,
            // so consecutive pages follow one another.
            const string sort = $"FarmName.ASC,Name.ASC";
            
            using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
            var url = $"{_appSettingsResourceUrl.Value.FieldsV2}/filters?page={page}&limit={limit}&sort={sort}";
           
            var parameters = new GetFieldsFiltersDto
            {
                HarvestYearId = harvestYearId,
                FarmIds = farmIds,
                FieldKind = 7,
                ProjectionLevel = ProjectionLevel.Full,
                CropIds = cropIds,
                CropFilter = cropFilter
            };
            
            // Paging and sort go in the query string, while the filters go in the serialized
            // request body.
            var response = await httpClient.PostAsJsonAsync(url, parameters, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // On a non-success status the response body is not read, and the caller gets a
                // fixed message.
                return Result.Failure<IPaginationOffset<Field>>(Error.Failure("Erreur lors de la récupération des parcelles", "A failure has occured."));
            }

            var result = await response.Content.ReadFromJsonAsync<PaginationOffset<Field>>(cancellationToken);
            return result;
            }
        catch (Exception ex)
        {
            // Every exception, including OperationCanceledException from the token, becomes a
            // failure carrying its message instead of being thrown.
            return Result.Failure<IPaginationOffset<Field>>(Error.Failure(ex.Message, "A failure has occured."));
        }
    }
    
      /// <summary>
      /// The filter arguments are forwarded unchanged to each page request, and each request asks
      /// for up to 10000 fields.
      /// </summary>
      public async Task<Result<IReadOnlyList<Field>>> GetAllFieldsAsync(Guid harvestYearId, List<Guid> farmIds, 
          List<Guid> cropIds, CropFilter cropFilter, CancellationToken cancellationToken)
        {
            const int limit = 10000;
            int page = 1;
            
            var allFields = new List<Field>();
            
            var result = await GetFieldsAsync(page, limit, harvestYearId, farmIds, cropIds, cropFilter, cancellationToken);            
            
            // A failure on the first page returns its original errors; a failure on a later page
            // returns a generic failure.
            if (!result.IsSuccess)
            {
                return Result.Failure<IReadOnlyList<Field>>(result.Errors);
            }
            
            allFields.AddRange(result.Value.Results);
            
            // Nombre total de pages
            var nbPages = (int)Math.Ceiling((double)result.Value.Total / limit);
            
            // Un seul appel suffit
            if (result.Value.Total <= limit)
            {
                // A Total of 0, or of up to 10000, ends here with only the first page's fields.
                return Result.Success<IReadOnlyList<Field>>(allFields);
            }

            // Plus d'un appel, on boucle
            while (++page <= nbPages)
            {
                // Example: a Total of 25000 gives nbPages = ceil(2.5) = 3, so the loop fetches
                // pages 2 and 3.
                var resultPaginated = await GetFieldsAsync(page, limit, harvestYearId, farmIds, 
                    cropIds, cropFilter, cancellationToken);
                
                if (!resultPaginated.IsSuccess)
                {
                    return Result.Failure<IReadOnlyList<Field>>(
                        Error.Failure("Erreur lors de la récupération des parcelles.", "A failure has occured."));
                }
                
                // Pages are appended in request order, so the list keeps the farm-then-field sort.
                allFields.AddRange(resultPaginated.Value.Results);
            }

            return Result.Success<IReadOnlyList<Field>>(allFields);
        }
}
