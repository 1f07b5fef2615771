/*
 * Farm and field adapters that answer from arrays fixed at construction, for the engine and
 * service tests.
 */
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

sealed class Farms(Guid[] ids) : IAuthorizedFarmAdapter
{
    /// <summary>
    /// Every id becomes an authorized farm named after its own id; the by-user read ignores the
    /// user and returns the same list.
    /// </summary>
    public Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(ids.Select(id => new AuthorizedFarm { Id = id, FarmName = id.ToString() }));

    public Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsByUserIdAsync(Guid userId, CancellationToken cancellationToken = default) =>
        GetAuthorizedFarmsAsync(cancellationToken);
}

/// <summary>Answers as ParcelActivity does: the fields of the harvest year and farms, filtered on crop ids or on having no crop.</summary>
sealed class Fields(Field[] fields) : IFieldAdapter
{
    public Task<Result<IReadOnlyList<Field>>> GetAllFieldsAsync(Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds, CropFilter cropFilter, CancellationToken cancellationToken)
    {
        // Year and farm must match in every case. With_Crop_Id then keeps only fields whose crop
        // is in cropIds, Without_Crop_Id keeps only fields with no crop, and any other filter
        // leaves crops unchecked.
        IReadOnlyList<Field> found = fields.Where(f => f.HarvestYearId == harvestYearId && farmIds.Contains(f.FarmId)
            && (cropFilter != CropFilter.With_Crop_Id || (f.CropId is { } c && cropIds.Contains(c)))
            && (cropFilter != CropFilter.Without_Crop_Id || f.CropId is null)).ToList();
        return Task.FromResult(Result.Success(found));
    }

    /// <summary>
    /// The paged read is not served; a test that reaches it fails with NotSupportedException.
    /// </summary>
    public Task<Result<IPaginationOffset<Field>>> GetFieldsAsync(int page, int limit, Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds, CropFilter cropFilter, CancellationToken cancellationToken) =>
        throw new NotSupportedException();
}
