/*
 * Contract for reading and deleting fields and their related data: crops, decision tools,
 * geometries, planted grapes and specifications, plus field activities and deleted-item ids. Most
 * members return ApiBusinessResult and page through page, limit and sort arguments. The two Post
 * filters, GetFieldDecisionToolsAsync and CallGetFieldSpecificationsAsyncV2 instead return Result
 * and take an optional cancellation token.
 */
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields;

public interface IFieldOrchestrator
{
    Task<ApiBusinessResult<List<Guid>>> CallGetDeletedItemsAsync(string? fromDateTime);
    Task<ApiBusinessResult<List<ActivityGetDTO>>> CallGetFieldActivitiesAsync(Guid id,string? operationKindIds,int status,string? fromDateTime,int page,int limit,string? sort);
    Task<ApiBusinessResult<FieldGetDTO>> CallGetFieldByIdAsync(Guid id, ProjectionLevel projection);
    /// <summary>
    /// Only this member declares its ApiBusinessResult nullable, so callers must check the awaited
    /// value for null before reading it.
    /// </summary>
    Task<ApiBusinessResult<FieldCropGetDTO>?> CallGetFieldCropAsync(Guid id);
    /// <summary>
    /// Decision tools are also returned by GetFieldDecisionToolsAsync, as a Result of IEnumerable
    /// that accepts cancellation.
    /// </summary>
    Task<ApiBusinessResult<List<FieldDecisionToolWebDto>>> CallGetFieldDecisionToolAsync(Guid id);
    Task<ApiBusinessResult<FieldGeometryWebDto>> CallGetFieldGeometriesAsync(Guid id);
    Task<ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>> CallGetFieldPlantedGrapesAsync(Guid id,int page,int limit,string? sort);
    Task<ApiBusinessResult<List<FieldGetDTO>>> CallGetFieldsBySiretAndYearAsync(
        int harvestYear,
        string farmNationalCode,
        string? fromDateTime,
        int page,
        int limit,
        string? sort,
        ProjectionLevel projection);
    Task<ApiBusinessResult<List<FieldSpecificationWebDTO>>> CallGetFieldSpecificationsAsync(Guid id, int page, int limit, string? sort);
    Task<ApiBusinessResult<Guid>> CallDeleteFieldAsync(Guid fieldId);
    Task<Result<IPaginationOffset<GetFieldFiltersResponse>>> PostFieldsFilterAsync(GetFieldFiltersRequest request, CancellationToken cancellationToken = default);
    Task<Result<List<CropReadModel>>> PostFieldCropsFilterAsync(GetCropsFiltersRequest request, CancellationToken cancellationToken = default);
    Task<Result<IEnumerable<FieldDecisionToolWebDto>>> GetFieldDecisionToolsAsync(Guid fieldId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike CallGetFieldSpecificationsAsync, the field id is passed apart from the request, and
    /// paging comes back as an IPaginationOffset.
    /// </summary>
    Task<Result<IPaginationOffset<GetFieldSpecificationsResponse>>> CallGetFieldSpecificationsAsyncV2(Guid fieldId,GetFieldSpecificationsRequest request ,CancellationToken cancellationToken = default);

}
