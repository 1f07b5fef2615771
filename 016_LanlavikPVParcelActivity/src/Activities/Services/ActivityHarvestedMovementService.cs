/*
 * Turns action-support DTOs into harvest movements, keeping only movements whose support has at
 * least one plot. It collects the distinct unit ids, fetches those units in one adapter call and
 * indexes them by id. Each movement then reads its unit's family, symbol and reference ratio from
 * that index; a missing unit falls back to Kg, an empty id and a zero ratio.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

internal sealed class ActivityHarvestedMovementService(IUnitAdapter unitAdapter) : IActivityHarvestedMovementService
{
    /// <summary>
    /// Converts action supports to harvest movements asynchronously.
    /// Exclude movement support with no plot support.
    /// </summary>
    public async Task<IReadOnlyCollection<HarvestMovement>> ToHarvestedMovementsAsync(IEnumerable<ActionSupportDTO> actionSupports, CancellationToken cancellationToken = default)
    {
        // ==> get ashms (movements)
        var ashms = actionSupports.SelectMany(actionSupport => actionSupport.ActionSupportHarvests).SelectMany(actionSupportHarvest => actionSupportHarvest.ActionSupportHarvestMovements).Where(ashm => ashm.ActionSupportHarvest?.ActionSupport?.Support?.Plots.Count > 0).ToArray();

        // Returning early skips the unit fetch when no movement passes the plot filter.
        if (ashms.Length == 0)
            return [];

        // ==> get WS gateway units
        var unitIds = ashms.Select(hm => hm.ActionSupportHarvest?.UnitId).OfType<Guid>().ToHashSet();
        var units = await unitAdapter.GetUnitsCachedAsync(unitIds, cancellationToken: cancellationToken);
        var unitDict = units.ToDictionary(u => u.Id);

        // ==> map ashms into movements
        var retVal = new List<HarvestMovement>();
        // FieldId takes the first plot's id; the earlier filter guarantees a plot exists, so First
        // cannot throw.
        retVal.AddRange(ashms.Select(ashm =>
        {
            // A unit id the adapter did not return gives null here, which the defaults below
            // absorb.
            var unit = ashm.ActionSupportHarvest == null ? null : unitDict.GetValueOrDefault(ashm.ActionSupportHarvest.UnitId);
            // Parsing ignores case, so "kg" maps to Kg; a family matching no member throws and
            // aborts the whole conversion.
            var uk = (UnitKinds)(unit?.UnitFamily != null ? Enum.Parse<UnitKinds>(unit.UnitFamily, true) : UnitKinds.Kg);
            return new HarvestMovement
            {
                Id = ashm.Id,
                Code = ashm.Code,
                ExternalThirdPartyId = ashm.ThirdId,
                HarvestProductId = ashm.HarvestId,
                Quantity = ashm.Quantity.GetValueOrDefault(),
                UnitId = unit?.Id ?? Guid.Empty,
                FieldId = ashm.ActionSupportHarvest?.ActionSupport?.Support?.Plots.Select(p => p.Id).First() ?? Guid.Empty,
                UnitKind = uk,
                UnitSymbol = unit?.Symbol,
                ReferenceUnitRatio = unit?.ReferenceUnitRatio ?? 0,
            };
        }));
        return retVal.AsReadOnly();
    }
}
