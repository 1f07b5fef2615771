/*
 * Builds activity records for supplies in the Other category. The first overload asks the shared
 * supply service to group supply ids by category and keeps only the Other group as a set. The
 * second overload then fetches the supply data, resolves their units and computes per-plot
 * worked-field details, joining the three by supply id and unit id. Worked-field details come from
 * one unit lookup per plot of each matching action support, run concurrently and grouped by supply
 * id. GetOtherSuppliesAsync is a separate id-keyed lookup through the adapter's non-cached call.
 */
using System.Collections.ObjectModel;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Service for managing other supplies within activities.
/// </summary>
internal sealed class ActivityOtherSupplyService : IActivityOtherSupplyService
{
    private IActivitySupplyService _activitySupplyService;
    private IOtherSupplyAdapter _otherSupplyAdapter;
    private IUnitAdapter _unitAdapter;
    private const SupplyCategories OtherSupplyCategory = SupplyCategories.Other;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="activitySupplyService">Service managing activity supplies.</param>
    /// <param name="otherSupplyAdapter">Adapter for OtherSupply operations.</param>
    /// <param name="unitAdapter">Adapter for Unit operations.</param>
    public ActivityOtherSupplyService(
        IActivitySupplyService activitySupplyService,
        IOtherSupplyAdapter otherSupplyAdapter,
        IUnitAdapter unitAdapter)
    {
        _activitySupplyService = activitySupplyService;
        _otherSupplyAdapter = otherSupplyAdapter;
        _unitAdapter = unitAdapter;
    }

    public async Task<IReadOnlyCollection<OtherSupplyActivity>> ToActivityOtherSuppliesAsync(
        IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId,
        CancellationToken cancellationToken = default)
    {
        var grouped = await _activitySupplyService
            .GetSupplyIdsGroupedByCategoryIdAsync(actionSupports, actionSupplies, cancellationToken);
        // When no Other group exists, an empty array is returned and neither adapter is called.
        if (!grouped.TryGetValue(
                OtherSupplyCategory, out var otherSupplyIds))
            return Array.Empty<OtherSupplyActivity>();

        // The set removes duplicate ids and matches the IReadOnlySet parameter of the second
        // overload, which uses it for Contains checks while filtering action supports.
        var otherSupplyIdsSet = otherSupplyIds.ToHashSet();

        return await ToActivityOtherSuppliesAsync(actionSupports, otherSupplyIdsSet, userId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<OtherSupplyActivity>> ToActivityOtherSuppliesAsync(
        IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> otherSupplyIds, 
        Guid userId, CancellationToken cancellationToken = default)
    {
        // The adapter may return fewer entries than requested ids, and only the returned entries
        // become activities.
        var otherSupplyData = await _otherSupplyAdapter.GetOtherSuppliesCachedAsync(otherSupplyIds, userId, cancellationToken: cancellationToken);

        // Unit ids are deduplicated into a set first, so several supplies sharing one unit are
        // resolved once.
        var supplyActivityUnitByUnitId = await _activitySupplyService.GetSupplyActivityUnitsAsync(
            otherSupplyData.Select(a => a.UnitId).ToHashSet(), cancellationToken);

        var workedFieldsGroupedByOtherSupplyIds =
            await GetWorkedFieldsByOtherSupplyIdsAsync(actionSupports, otherSupplyIds, cancellationToken);

        // Each returned supply yields one activity. Unit stays default when its unit id was not
        // resolved. A supply that no plot referenced gets a fresh empty list, because the fallback
        // argument is evaluated per supply.
        var otherSupplyActivities = otherSupplyData
            .Select(otherSupply => new OtherSupplyActivity
            {
                Id = otherSupply.Id,
                Name = otherSupply.Name,
                SupplyCategory = (int)SupplyCategories.Other,
                ReferentialId = otherSupply.ReferentialId,
                ReferentialName = otherSupply.ReferentialName,
                FamilyName = otherSupply.FamilyName,
                Unit = supplyActivityUnitByUnitId.GetValueOrDefault(otherSupply.UnitId),
                WorkedFieldDetails =
                    workedFieldsGroupedByOtherSupplyIds.GetValueOrDefault(otherSupply.Id,
                        new(0)),
            });

        // The spread forces the lazy Select to run once here, so the returned collection is
        // already materialized.
        return [.. otherSupplyActivities];
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<Guid, OtherSupply>> GetOtherSuppliesAsync(
        IReadOnlySet<Guid> otherSupplyIds, CancellationToken cancellationToken = default)
    {
        var otherSupplies = await _otherSupplyAdapter.GetOtherSuppliesAsync(otherSupplyIds, cancellationToken);
        // ToDictionary throws if the results contain the same Id twice.
        return otherSupplies.Value.Results.ToDictionary(os => os.Id);
    }

    /// <summary>
    /// Retrieves worked fields grouped by other supply IDs from action supports data.
    /// </summary>
    /// <param name="actionSupports">The collection of action support DTOs to process.</param>
    /// <param name="otherSupplyIds">Set of OtherSupply IDs to filter worked fields.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A read-only dictionary mapping other supply IDs to their respective worked field details lists.</returns>
    private async Task<ReadOnlyDictionary<Guid, List<WorkedFieldOtherSupplyDetail>>>
        GetWorkedFieldsByOtherSupplyIdsAsync(
            IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> otherSupplyIds,
            CancellationToken cancellationToken = default)
    {
        // Keeps supports that reference at least one requested supply and have plots. A null
        // Support makes the lifted comparison false, so the later access to Support.Plots only
        // sees non-null supports. One task is created per support and plot pair. All supplies of
        // the support are passed, so the result can hold keys outside otherSupplyIds; callers only
        // look up the ids they need. A null WorkedSurface becomes 0.
        var tasks = actionSupports
            .Where(actionSupport =>
                actionSupport.ActionSupportSupplies.Any(actionSupportSupply =>
                    otherSupplyIds.Contains(actionSupportSupply.SupplyId)) &&
                actionSupport.Support?.Plots.Count > 0)
            .SelectMany(actionSupport => actionSupport.Support.Plots, (actionSupport, plot) =>
                GetWorkedFieldOtherSupplyDetailsAsync(plot,
                    actionSupport.ActionSupportSupplies,
                    actionSupport.WorkedSurface.GetValueOrDefault(), cancellationToken))
            .ToList();

        // The tasks run concurrently, and a failure in any unit lookup surfaces here and fails the
        // whole call.
        var workedFieldDetails = await Task.WhenAll(tasks);

        // Details from all plots are flattened, so one supply used on three plots ends up as one
        // group of three entries.
        var workedFields = workedFieldDetails
            .SelectMany(wf => wf)
            .GroupBy(wf => wf.SupplyId);

        var otherSupplyIdByWorkedFields = workedFields.ToDictionary(g => g.Key, g => g.ToList());

        return otherSupplyIdByWorkedFields.AsReadOnly();
    }

    /// <summary>
    /// Retrieves worked field other supply details for a specific plot and its action support supplies.
    /// </summary>
    /// <param name="plot">The plot DTO containing surface unit and support information.</param>
    /// <param name="actionSupportSupplies">Collection of action support supply DTOs.</param>
    /// <param name="workedSurface">The total worked surface area.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>An array of <see cref="WorkedFieldOtherSupplyDetail"/> objects, one per action support supply.</returns>
    private async Task<WorkedFieldOtherSupplyDetail[]> GetWorkedFieldOtherSupplyDetailsAsync(PlotDTO plot,
        IEnumerable<ActionSupportSupplyDTO> actionSupportSupplies, decimal workedSurface,
        CancellationToken cancellationToken = default)
    {
        // One unit lookup per plot converts the plot's surface unit to the reference unit.
        var unitData = await _unitAdapter.GetUnitCachedAsync(plot.SurfaceUnitId,
            cancellationToken: cancellationToken);
        // A missing unit gives a ratio of zero, which makes every dose on that plot zero.
        var plotSurfaceUnitConversion = unitData?.ReferenceUnitRatio ?? decimal.Zero;

        // Dose is quantity times ratio divided by worked surface. For example, quantity 10, ratio
        // 10000 and worked surface 2 give 50000. A zero surface yields 0 instead of a division
        // error. A null Quantity counts as 0 for Dose but stays null in Quantity.
        var workedFieldOtherSupplyDetails = actionSupportSupplies.Select(actionSupportSupply =>
            new WorkedFieldOtherSupplyDetail
            {
                FieldId = plot.Id,
                Quantity = actionSupportSupply.Quantity,
                Dose = workedSurface != decimal.Zero
                    ? actionSupportSupply.Quantity.GetValueOrDefault() *
                      plotSurfaceUnitConversion / workedSurface
                    : decimal.Zero,
                SupportId = plot.SupportId,
                SupplyId = actionSupportSupply.SupplyId
            }).ToArray();

        return workedFieldOtherSupplyDetails;
    }
}
