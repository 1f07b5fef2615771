/*
 * Fetches a filtered, paginated equipment list from an internal HTTP service. Paging and sorting
 * go into the query string. The filter criteria travel in a JSON body built by a private record,
 * which is serialized with the application's configured HTTP JSON options. The response is turned
 * into a Result, and a success is wrapped again under the pagination interface type while errors
 * pass through unchanged.
 */
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Equipments;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using System.Net.Http.Json;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class EquipmentsAdapter : IInternalEquipmentsAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _externalServicesHttpClientFactory;
    /// <summary>
    /// These are the ASP.NET Core HTTP JSON options, so the request body follows the application's
    /// configured serializer settings instead of the defaults.
    /// </summary>
    private readonly IOptions<JsonOptions> _jsonOptions;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public EquipmentsAdapter(
        IExternalServicesHttpClientForInternalCalls httpClientFactory,
        IOptions<JsonOptions> jsonOptions,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _externalServicesHttpClientFactory = httpClientFactory;
        _jsonOptions = jsonOptions;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<IPaginationOffset<GetEquipmentResponse>>> GetEquipmentsAsync(GetInternalEquipmentsFilter filter, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = _externalServicesHttpClientFactory.CreateClient();

        string url = _appSettingsResourceUrl.Value.Equipment + "/filters";
        // Only paging and sorting come from the filter into the URL. Ids, visibility and
        // attachment criteria are sent in the body.
        string urlWithQueryString = filter.BuildUrlPaginatedAndSorted(url);

        // Le POST évite de dépasser les limites de longueur d'URL
        var httpResponseMessage = await httpClient.PostAsJsonAsync(urlWithQueryString, GetInternalEquipmentsRequestBody.Create(filter), _jsonOptions.Value.SerializerOptions, cancellationToken);
        // The label passed here names the operation for the shared response handler.
        var result = await httpResponseMessage.HandleHttpResponse<PaginationOffset<GetEquipmentResponse>>("GetInternalEquipments", cancellationToken);

        // Match does the same as the explicit IsSuccess branches in the other adapters: on success
        // it wraps the value and warnings under the interface type, and otherwise it returns the
        // errors.
        return result.Match((value, warnings) => Result.Success<IPaginationOffset<GetEquipmentResponse>>(value, warnings), errors => errors);
    }

    /// <summary>
    /// Defines the JSON shape of the request body. Its setters are private init, so only Create can
    /// fill in values.
    /// </summary>
    private sealed record GetInternalEquipmentsRequestBody : IVisibilityRequest, ICompanyAttachmentLevel, IFarmGroupAttachmentLevel
    {
        public IReadOnlyCollection<Guid> Ids { get; private init; } = [];
        public Lanlavik.PV.Shared.Enums.VisibilityFilter Visibility { get; private init; }
        public Lanlavik.PV.Shared.Enums.LoadingLevel CompanyAttachmentLevel { get; private init; }
        public IReadOnlyList<Guid> CompanyIds { get; private init; } = [];
        public Lanlavik.PV.Shared.Enums.LoadingLevel FarmGroupAttachmentLevel { get; private init; }
        public IReadOnlyList<Guid> FarmGroupIds { get; private init; } = [];

        /// <summary>
        /// ToArray copies each collection from the filter, so the body is a snapshot, and any lazy
        /// sequence is enumerated exactly once here.
        /// </summary>
        public static GetInternalEquipmentsRequestBody Create(GetInternalEquipmentsFilter filter) => new()
        {
            Ids = filter.Ids.ToArray(),
            Visibility = filter.Visibility,
            CompanyAttachmentLevel = filter.CompanyAttachmentLevel,
            CompanyIds = filter.CompanyIds.ToArray(),
            FarmGroupAttachmentLevel = filter.FarmGroupAttachmentLevel,
            FarmGroupIds = filter.FarmGroupIds.ToArray()
        };
    }
}
