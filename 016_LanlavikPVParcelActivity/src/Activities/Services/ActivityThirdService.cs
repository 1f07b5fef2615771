/*
 * Turns action-support third DTOs into farm labor entries and agricultural contractor entries for
 * an activity. Both public methods use one shared filter: it drops entries without plots, fetches
 * the kinds of each distinct third concurrently through the third adapter's cached lookup, and
 * keeps only entries whose third has a requested kind. Each kept entry becomes one output item
 * bound to the first plot of its support. For example, entries for thirds A, A and B, where A has
 * kind FarmLabor and B has WorkProvider, give two farm labors and one contractor.
 */
using System.Collections.ObjectModel;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

internal sealed class ActivityThirdService : IActivityThirdService
{
    private readonly IThirdAdapter _thirdAdapter;

    public ActivityThirdService(IThirdAdapter thirdAdapter)
    {
        _thirdAdapter = thirdAdapter;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<ActivityFarmLabor>> GetFarmLaborsAsync(IEnumerable<ActionSupportThirdDTO> actionSupportThirds, Guid userId, CancellationToken cancellationToken = default)
    {
        // Filter third kind FarmLabor
        var actionSupportFarmLabors = await FilterActivityThirdsByThirdKindAsync(actionSupportThirds.ToArray(), [ThirdKinds.FarmLabor], userId, cancellationToken);

        // Map to ActivityFarmLabor
        var farmLabors = new List<ActivityFarmLabor>();
        // First cannot throw here, because the filter kept only entries with at least one plot.
        farmLabors.AddRange(actionSupportFarmLabors.Select(ast => new ActivityFarmLabor
        {
            FarmLaborId = ast.ThirdId,
            // There is only one farm labor involved in a plot of land
            FieldId = ast.ActionSupport!.Support!.Plots.Select(p => p.Id).First(),
            Duration = ast.Duration
        }));
        return farmLabors;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<ActivityAgriculturalContractor>> GetAgriculturalContractorsAsync(IEnumerable<ActionSupportThirdDTO> actionSupportThirds, Guid userId, CancellationToken cancellationToken = default)
    {
        // Filter third kind AgriculturalContractor
        var actionSupportAgriculturalContractors = await FilterActivityThirdsByThirdKindAsync(actionSupportThirds.ToArray(), [ThirdKinds.WorkProvider], userId, cancellationToken);

        // Map to ActivityAgriculturalContractor
        var agriculturalContractors = new List<ActivityAgriculturalContractor>();
        // Contractors are matched on ThirdKinds.WorkProvider; as with farm labors, the filter
        // guarantees a plot for First.
        agriculturalContractors.AddRange(actionSupportAgriculturalContractors.Select(ast => new ActivityAgriculturalContractor
        {
            ThirdPartyId = ast.ThirdId,
            // There is only one agricultural contractor involved in a plot of land
            FieldId = ast.ActionSupport!.Support!.Plots.Select(p => p.Id).First(),
            Duration = ast.Duration
        }));
        return agriculturalContractors;
    }

    private async Task<ReadOnlyCollection<ActionSupportThirdDTO>> FilterActivityThirdsByThirdKindAsync(ActionSupportThirdDTO[] actionSupportThirds, HashSet<ThirdKinds> thirdKinds, Guid userId, CancellationToken cancellationToken = default)
    {
        // Filter ActionSupports with plots
        var actionSupportThirdsWithPlots = actionSupportThirds.Where(t => t.ActionSupport?.Support?.Plots.Count > 0).ToArray();
        // With no plot-bearing entries the adapter is not called at all.
        if (actionSupportThirdsWithPlots.Length == 0)
        {
            return Array.Empty<ActionSupportThirdDTO>().AsReadOnly();
        }

        // Get distinct third ids to retrieve their kinds
        var thirdIds = actionSupportThirdsWithPlots.Select(ast => ast.ThirdId).ToHashSet();
        // The ids are deduplicated first, so each third is looked up once no matter how many
        // entries reference it.
        var thirdKindsByThirdId = await GetThirdKindsByThirdIdAsync(thirdIds, userId, cancellationToken);

        // Finally filter the action support thirds by third kind
        return actionSupportThirdsWithPlots.Where(ast =>
        {
            // Every looked-up id gets a dictionary entry, possibly an empty set, so a third with
            // no kinds fails Any and is dropped.
            if (thirdKindsByThirdId.TryGetValue(ast.ThirdId, out var thirdKindsInDb))
            {
                return thirdKindsInDb.Any(k => thirdKinds.Contains(k));
            }

            return false;
        }).ToArray().AsReadOnly();
    }

    /// <summary>
    /// All lookups start together and are awaited with Task.WhenAll, so one failing lookup faults
    /// the whole call.
    /// </summary>
    private async Task<ReadOnlyDictionary<Guid, HashSet<ThirdKinds>>> GetThirdKindsByThirdIdAsync(HashSet<Guid> thirdIds, Guid userId, CancellationToken cancellationToken = default)
    {
        if (thirdIds.Count == 0)
        {
            return new ReadOnlyDictionary<Guid, HashSet<ThirdKinds>>(new Dictionary<Guid, HashSet<ThirdKinds>>());
        }

        // Retrieve third kinds cached (parallel fan-out)
        var thirdKinds = await Task.WhenAll(thirdIds.Select(async thirdId =>
        {
            // A null answer from the adapter counts as no kinds.
            var kinds = await _thirdAdapter.GetThirdKindsCachedAsync(thirdId, userId, cancellationToken: cancellationToken) ?? [];
            return (ThirdId: thirdId, ThirdKinds: kinds.Select(tk => (ThirdKinds)tk).ToHashSet());
        }));

        // The keys come from a HashSet, so ToDictionary meets no duplicate keys.
        return thirdKinds.ToDictionary(ttk => ttk.ThirdId, ttk => ttk.ThirdKinds).AsReadOnly();
    }
}
