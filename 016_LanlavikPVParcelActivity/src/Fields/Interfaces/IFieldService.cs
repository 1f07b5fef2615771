using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Fields.Interfaces;

/// <summary>
/// This interface provides services  on fields model.
/// </summary>
public interface IFieldService
{
    /// <summary>
    /// Loads the fields asynchronous.
    /// </summary>
    /// <param name="farmIds">The farm ids.</param>
    /// <param name="year">The year.</param>
    /// <param name="paginationManager">The pagination manager.</param>
    /// <param name="projection">The projection.</param>
    /// <returns></returns>
    Task<Result<System.Tuple<System.Collections.Generic.List<Field>, int>>> LoadFieldsAsync(
        System.Collections.Generic.List<System.Guid> farmIds, int year, System.DateTime? fromDateTime,
        PaginationManager<Field> paginationManager, ProjectionLevel projection);

    /// <summary>
    /// Gets the fields with filters asynchronous.
    /// Returns a pagination offset with the field and its geometries.
    /// </summary>
    /// <param name="filters">The filters.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    Task<Result<IPaginationOffset<FieldWithGeometries>>> GetFieldsWithFiltersAsync(GetFieldsFilters filters, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the field crops asynchronous.
    /// </summary>
    /// <param name="filters">The filters.</param>
    /// <param name="domainId">The domain identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    Task<Result<List<CropReadModel>>> GetFieldCropsAsync(GetCropsFilters filters, int domainId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the field with a specific projection level asynchronous.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    /// <param name="projection">The projection.</param>
    /// <returns></returns>
    Task<Result<Field>> LoadFieldAsync(System.Guid fieldId, ProjectionLevel projection);

    /// <summary>
    /// Loads the field decision tools asynchronous.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    Task<Result<List<FieldDecisionTool>>> LoadFieldDecisionToolsAsync(Guid fieldId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the field specifications asynchronous.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    /// <param name="pagManager">The pag manager.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    Task<Result<IPaginationOffset<FieldSpecification>>> LoadFieldSpecificationsAsync(System.Guid fieldId, PaginationManager<FieldSpecification> pagManager, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the field geometries asynchronous.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    /// <returns></returns>
    Task<Result<FieldGeometry>> LoadFieldGeometriesAsync(System.Guid fieldId);

    /// <summary>
    /// Loads the field planted grapes.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    /// <param name="pagManager">The pag manager.</param>
    /// <returns></returns>
    Result<System.Collections.Generic.List<FieldPlantedGrape>> LoadFieldPlantedGrapes(System.Guid fieldId, PaginationManager<FieldPlantedGrape> pagManager);

    /// <summary>
    /// Determine if fields are authorised in UserDomainPermission.
    /// </summary>
    /// <param name="fieldIds">List of field identifiers.</param>
    /// <returns></returns>
    Task<Result<System.Collections.Generic.Dictionary<System.Guid, bool>>> AreFieldsAuthorizedAsync(System.Collections.Generic.List<System.Guid> fieldIds);

    /// <summary>
    /// Loads the field crop.
    /// </summary>
    /// <param name="fieldId">The field identifier.</param>
    Result<FieldCrop> LoadFieldCrop(System.Guid fieldId);

    /// <summary>
    /// Determines if fields have the same harvest year.
    /// </summary>
    /// <param name="ids">List of field identifiers.</param>
    /// <returns></returns>
    Result<bool> DoFieldsHaveSameHarvestYear(List<Guid> ids);

    /// <summary>
    /// Gets the farm ids from field ids.
    /// </summary>
    /// <param name="ids">List of field identifiers.</param>
    /// <returns></returns>
    Result<List<Guid>> GetFarmIdsFromFieldIds(List<Guid> ids);

    /// <summary>
    /// Gets the dico id and PVPlotKindid from field ids.
    /// </summary>
    /// <param name="ids">List of field identifiers.</param>
    /// <returns></returns>
    Result<Dictionary<Guid, int>> GetDicIdAndPVPlotKindId(List<Guid> ids);

    /// <summary>
    /// Determines if fields have the same farm group.
    /// </summary>
    /// <param name="ids">List of field identifiers.</param>
    /// <returns></returns>
    Result<bool> DoFieldsHaveSameFarmGroup(List<Guid> ids);

    /// <summary>
    /// Gets The list of field ids modified after fromDateTime.
    /// </summary>
    /// <param name="fromDateTime"></param>
    /// <returns></returns>
    Result<List<Guid>> GetDeletedItemIds(DateTime? fromDateTime);

    /// <summary>
    /// Deletes a field asynchronously.
    /// </summary>
    Task<Result> DeleteFieldAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets supports Ids related to fields.
    /// </summary>
    /// <param name="fieldsIds"></param>
    /// <returns></returns>
    Result<Dictionary<Guid, Guid>> GetSupportIdsFromFields(List<Guid> fieldsIds);
}
