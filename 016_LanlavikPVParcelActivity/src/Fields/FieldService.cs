/*
 * Serves field reads and field deletion. Most calls are synchronous data-access methods wrapped in
 * Task.FromResult, so their async signatures never yield; only crop loading and the authorization
 * check await other asynchronous calls. Paged calls first check the PaginationManager's own Result
 * and return its errors without touching the data access. The authorization check combines the
 * farms returned by the authorized-farm adapter with a data-access check of the requested field
 * ids.
 */
using Lanlavik.PV.ParcelActivity.Fields.Converters;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Fields;

/// <summary>
/// Fields of the farms the current user may see: reads through the field data access (SQL) and repository (EF),
/// deletion through the field writer.
/// </summary>
internal sealed class FieldService(
    IFieldDataAccess fieldDataAccess,
    IFieldRepository fieldRepository,
    IFieldServiceAdapter fieldServiceAdapter,
    IAuthorizedFarmAdapter authorizedFarmAdapter) : IFieldService
{
    public Task<Result<Tuple<List<Field>, int>>> LoadFieldsAsync(List<Guid> farmIds, int year, DateTime? fromDateTime,
        PaginationManager<Field> paginationManager, ProjectionLevel projection)
    {
        // An errored pagination manager short-circuits the call and returns its errors, with no
        // query run.
        if (paginationManager.Result.IsError)
        {
            return Task.FromResult<Result<Tuple<List<Field>, int>>>(paginationManager.Result.Errors);
        }

        // The third argument is passed as null. totalCount is filled by the data access through
        // the out parameter and returned beside the page's fields.
        var fields = fieldDataAccess.LoadFields(farmIds, year, null, fromDateTime, paginationManager, out var totalCount, projection);
        return Task.FromResult(Result.Success(Tuple.Create(fields, totalCount)));
    }

    /// <summary>
    /// One page of the fields matching the filters; the geometries are added unless the projection is light or minimal.
    /// </summary>
    public Task<Result<IPaginationOffset<FieldWithGeometries>>> GetFieldsWithFiltersAsync(GetFieldsFilters filters, CancellationToken cancellationToken = default)
    {
        // The data access returns both the paged rows and a total. Both are later passed to
        // PaginationOffset.Create together with the filter's Limit and Page.
        var (paged, total) = fieldDataAccess.LoadFieldsFilters(filters);

        // Starts empty, so light or minimal projections and empty pages convert without any
        // geometry lookup.
        IReadOnlyDictionary<Guid, FieldGeometry> geometries = new Dictionary<Guid, FieldGeometry>();
        if (filters.ProjectionLevel is not (ProjectionLevel.Light or ProjectionLevel.Minimal) && paged.Count > 0)
        {
            // One batched load covers all ids on the page; the HashSet removes duplicate ids
            // before the call.
            geometries = fieldDataAccess.LoadFieldGeometries(paged.Select(f => f.Id).ToHashSet()).AsReadOnly();
        }

        IPaginationOffset<FieldWithGeometries> page = PaginationOffset<FieldWithGeometries>.Create(
            paged.ToFieldWithGeometries(geometries).ToList(), total, filters.Limit, filters.Page);
        return Task.FromResult(Result.Success(page));
    }

    public async Task<Result<List<CropReadModel>>> GetFieldCropsAsync(GetCropsFilters filters, int domainId, CancellationToken cancellationToken = default)
        => await fieldRepository.LoadFieldCropsAsync(filters, domainId);

    public Task<Result<Field>> LoadFieldAsync(Guid fieldId, ProjectionLevel projection)
    {
        var field = fieldDataAccess.LoadField(fieldId, projection);
        // A missing field becomes a FIELD_NOT_FOUND not-found error; otherwise the Field converts
        // implicitly to a successful Result.
        return Task.FromResult<Result<Field>>(field is null
            ? Error.NotFoundByIdWithGenericalMessage("Field", fieldId.ToString(), "FIELD_NOT_FOUND")
            : field);
    }

    public Task<Result<List<FieldDecisionTool>>> LoadFieldDecisionToolsAsync(Guid fieldId, CancellationToken cancellationToken = default)
        => Task.FromResult<Result<List<FieldDecisionTool>>>(fieldDataAccess.LoadFieldDecisionTools(fieldId));

    public Task<Result<IPaginationOffset<FieldSpecification>>> LoadFieldSpecificationsAsync(Guid fieldId, PaginationManager<FieldSpecification> pagManager, CancellationToken cancellationToken = default)
    {
        // This is the same guard as in LoadFieldsAsync: an errored pagination manager returns its
        // errors before any query.
        if (pagManager.Result.IsError)
        {
            return Task.FromResult<Result<IPaginationOffset<FieldSpecification>>>(pagManager.Result.Errors);
        }

        var specifications = fieldDataAccess.LoadFieldSpecifications(fieldId, pagManager, out var totalCount);
        // The page reports the manager's Limit and Page alongside the total from the data access.
        IPaginationOffset<FieldSpecification> page = PaginationOffset<FieldSpecification>.Create(specifications, totalCount, pagManager.Limit, pagManager.Page);
        return Task.FromResult(Result.Success(page));
    }

    /// <summary>
    /// The field's geometries with its non-spreadable (ZNT) areas.
    /// </summary>
    public Task<Result<FieldGeometry>> LoadFieldGeometriesAsync(Guid fieldId)
        => Task.FromResult<Result<FieldGeometry>>(fieldDataAccess.LoadFieldGeometries(fieldId, true));

    public Result<List<FieldPlantedGrape>> LoadFieldPlantedGrapes(Guid fieldId, PaginationManager<FieldPlantedGrape> pagManager)
    {
        // Returns the manager's errors before querying, as the other paged reads do.
        if (pagManager.Result.IsError)
        {
            return pagManager.Result.Errors;
        }

        return fieldDataAccess.LoadFieldPlantedGrapes(fieldId, pagManager);
    }

    /// <summary>
    /// For each existing field among those given, whether it belongs to a farm the current user is authorized on.
    /// </summary>
    public async Task<Result<Dictionary<Guid, bool>>> AreFieldsAuthorizedAsync(List<Guid> fieldIds)
    {
        var authorizedFarms = await authorizedFarmAdapter.GetAuthorizedFarmsAsync();
        // A null farm list from the adapter is treated as no authorized farm, so the data access
        // receives an empty list instead of null.
        var authorizedFarmIds = authorizedFarms?.Select(farm => farm.Id).ToList() ?? [];
        return fieldDataAccess.AreFieldsAuthorized(authorizedFarmIds, fieldIds);
    }

    public Result<FieldCrop> LoadFieldCrop(Guid fieldId) => fieldDataAccess.LoadFieldCrop(fieldId);

    public Result<bool> DoFieldsHaveSameHarvestYear(List<Guid> ids) => fieldDataAccess.DoFieldsHaveSameHarvestYear(ids);

    public Result<List<Guid>> GetFarmIdsFromFieldIds(List<Guid> ids) => fieldDataAccess.GetFarmIdsFromFieldIds(ids);

    public Result<Dictionary<Guid, int>> GetDicIdAndPVPlotKindId(List<Guid> ids) => fieldDataAccess.GetDicIdAndPVPlotKindId(ids);

    public Result<bool> DoFieldsHaveSameFarmGroup(List<Guid> ids) => fieldDataAccess.DoFieldsHaveSameFarmGroup(ids);

    public Result<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime) => fieldDataAccess.GetDeletedItemIds(fromDateTime);

    /// <summary>
    /// The field writer runs synchronously; its Result is only wrapped in a completed task.
    /// </summary>
    public Task<Result> DeleteFieldAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(fieldServiceAdapter.DeleteField(id));

    public Result<Dictionary<Guid, Guid>> GetSupportIdsFromFields(List<Guid> fieldsIds) => fieldDataAccess.GetSupportIdsFromFields(fieldsIds);
}
