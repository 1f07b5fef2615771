/*
 * Turns a consent change, given as a farm tree and a field tree of Grant, Revoke and
 * NothingChanged actions, into granted and revoked sets of farm ids and field ids. ComputeAsync
 * fills the farm cache first, then the field cache, then walks each tree top-down. A root-level
 * action applies to every cached id, and deeper nodes override it: a Grant takes the id out of the
 * revoked set and a Revoke takes it out of the granted set. Both caches are instance fields
 * rebuilt on each call, so an instance holds the state of its latest ComputeAsync.
 */
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.GeofoliaConsent.Fields;

namespace Lanlavik.PV.GeofoliaConsent;

public class ConsentComputationEngine
{
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IFieldAdapter _fieldAdapter;

    /// <summary>
    /// Views of the caches as last built; the field cache is reassigned on each rebuild, so a
    /// reference taken earlier keeps the old dictionary.
    /// </summary>
    internal HashSet<Guid> AuthorizedFarmsCache => _authorizedFarmsCache;
    internal Dictionary<Guid, List<Field>> FieldsCache => _fieldsCache;

    private HashSet<Guid> _authorizedFarmsCache = [];
    private Dictionary<Guid, List<Field>> _fieldsCache = [];

    public ConsentComputationEngine(IAuthorizedFarmAdapter authorizedFarmAdapter, IFieldAdapter fieldAdapter)
    {
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _fieldAdapter = fieldAdapter;
    }

    public async Task<ConsentResolutionResult> ComputeAsync(RootNode farmTree, RootNode fieldTree, Guid harvestYearId, CancellationToken cancellationToken)
    {
        // The farm cache must come first: on the load-all path BuildFieldCache asks for fields of
        // exactly the farm ids held in _authorizedFarmsCache.
        await BuildFarmCache(farmTree, fieldTree, cancellationToken);
        await BuildFieldCache(harvestYearId, farmTree, fieldTree, cancellationToken);

        // The collectors only read the caches filled above and make no adapter calls.
        var (farmGranted, farmRevoked) = CollectFarmIds(farmTree);
        var (fieldGranted, fieldRevoked) = CollectFieldIds(fieldTree);

        return new ConsentResolutionResult
        {
            GrantedFarmIds = farmGranted,
            RevokedFarmIds = farmRevoked,
            GrantedFieldIds = fieldGranted,
            RevokedFieldIds = fieldRevoked
        };
    }

    /// <summary>
    /// A root Grant or Revoke caches every farm the adapter reports; otherwise the cache is the
    /// union of farm ids keyed in either tree, e.g. farm tree {A} and field tree {A, B} give {A,
    /// B}.
    /// </summary>
    private async Task BuildFarmCache(RootNode farmTree, RootNode fieldTree, CancellationToken cancellationToken)
    {
        _authorizedFarmsCache.Clear();

        if (farmTree.Action == Action.Grant || farmTree.Action == Action.Revoke)
        {
            var authorizedFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken);
            _authorizedFarmsCache = authorizedFarms.Select(af => af.Id).ToHashSet();
        }
        else
        {
            var farmIdsFromTree = farmTree.FarmNodes.Keys.ToHashSet();
            var farmIdsFromFieldTree = fieldTree.FarmNodes.Select(i => i.Key).ToList();
            farmIdsFromTree.UnionWith(farmIdsFromFieldTree);

            // With no farm nodes in either tree the cache stays as cleared, so it is empty.
            if (farmIdsFromTree.Count == 0) return;
            _authorizedFarmsCache = farmIdsFromTree;
        }
    }

    /// <summary>
    /// Fields are first gathered in an index keyed by field id, so a field returned by several
    /// loads is kept once (last copy read), then grouped per farm.
    /// </summary>
    private async Task BuildFieldCache(Guid harvestYearId, RootNode farmTree, RootNode fieldTree, CancellationToken cancellationToken)
    {
        _fieldsCache.Clear();
        var fieldIndex = new Dictionary<Guid, Field>();

        // One call covers every farm in the farm cache; when the farm root is NothingChanged that
        // cache holds only the tree farm ids, so only those farms are loaded.
        if (ShouldLoadAllFields(farmTree, fieldTree))
        {
            var allFields = await _fieldAdapter.GetAllFieldsAsync(harvestYearId, _authorizedFarmsCache.ToList(),
                cancellationToken: cancellationToken);
            AddFields(allFields.Value, fieldIndex);
            FinalizeFieldCache(fieldIndex);
            return;
        }

        // A query with null CropIds asks for all fields of a farm; a crop list asks for those
        // crops, where an empty id stands for fields without crop.
        var queries = BuildFieldQueries(farmTree, fieldTree);
        if (queries.Count == 0) return;

        // Load fields that don't have a CropId
        await LoadFieldsWithNoCrop(harvestYearId,
            queries.Where(q => q.CropIds == null)
                .Select(q => q.FarmId)
                .Distinct(),
            fieldIndex,
            cancellationToken);

        // Load fields that have a CropId
        await LoadFieldsWithCrops(harvestYearId, queries
            .Where(q => q.CropIds != null && q.CropIds.Any(c => !GuidHelper.IsNullOrEmpty(c)))
            .GroupBy(q => q.FarmId), fieldIndex, cancellationToken);

        // Load fields that have a WITHOUT_CROP_ID
        await LoadFieldsWithoutCrop(harvestYearId,
            queries.Where(q =>
                    q.CropIds != null && q.CropIds.Any(GuidHelper.IsNullOrEmpty))
                .Select(q => q.FarmId)
                .Distinct(),
            fieldIndex,
            cancellationToken);

        // The three loads can overlap for one farm; the index has already merged them by field id.
        FinalizeFieldCache(fieldIndex);
    }

    /// <summary>
    /// True when the field root is Grant or Revoke, or the farm root is Revoke.
    /// </summary>
    private static bool ShouldLoadAllFields(RootNode farmTree, RootNode fieldTree)
    {
        return fieldTree.Action == Action.Grant
               || fieldTree.Action == Action.Revoke
               || farmTree.Action == Action.Revoke;
    }

    /// <summary>
    /// FarmId with optional crop filter; null CropIds means no crop filtering.
    /// </summary>
    private record FieldQuery(Guid FarmId, List<Guid>? CropIds);

    /// <summary>
    /// A farm can appear in several queries. A NothingChanged farm whose only changes are field
    /// nodes gets none, since those ids are added directly during collection.
    /// </summary>
    private static List<FieldQuery> BuildFieldQueries(RootNode farmTree, RootNode fieldTree)
    {
        var queries = new List<FieldQuery>();

        queries.AddRange(farmTree.FarmNodes.Values
            .Where(f => f.Action == Action.Revoke)
            .Select(f => new FieldQuery(f.Id, null)));

        queries.AddRange(fieldTree.FarmNodes.Values
            .Where(f => f.Action is Action.Grant or Action.Revoke)
            .Select(f => new FieldQuery(f.Id, null)));

        // Example: farm F is NothingChanged with crop nodes C1 Grant and C2 NothingChanged, which
        // gives FieldQuery(F, [C1]).
        queries.AddRange(fieldTree.FarmNodes.Values
            .Where(f => f.Action == Action.NothingChanged
                && f.FarmCropNodes.Values.Any(fc => fc.Action is Action.Grant or Action.Revoke))
            .Select(f => new FieldQuery(f.Id,
                f.FarmCropNodes.Values
                    .Where(fc => fc.Action is Action.Grant or Action.Revoke)
                    .Select(fc => fc.CropId)
                    .ToList())));

        return queries;
    }

    /// <summary>
    /// One call for all farms; a failed result adds nothing to the index and is not reported.
    /// </summary>
    private async Task LoadFieldsWithNoCrop(Guid harvestYearId, IEnumerable<Guid> farmIds, Dictionary<Guid, Field> fieldIndex, CancellationToken cancellationToken)
    {
        if (farmIds == null || !farmIds.Any()) return;

        var result = await _fieldAdapter.GetAllFieldsAsync(
            harvestYearId,
            farmIds.ToList(),
            cancellationToken: cancellationToken);

        if (result.IsSuccess) AddFields(result.Value, fieldIndex);
    }

    /// <summary>
    /// One call per farm, merging the crop ids of all its queries. Example: (F, [C1, Empty]) and
    /// (F, [C1, C2]) give one With_Crop_Id call for F with [C1, C2], and the Empty entry also sends
    /// F to LoadFieldsWithoutCrop.
    /// </summary>
    private async Task LoadFieldsWithCrops(Guid harvestYearId, IEnumerable<IGrouping<Guid, FieldQuery>> groupedQueries, Dictionary<Guid, Field> fieldIndex, CancellationToken cancellationToken)
    {
        if (groupedQueries == null || !groupedQueries.Any()) return;

        foreach (var group in groupedQueries)
        {
            var cropIds = group.SelectMany(q => q.CropIds)
                .Where(c => c != Guid.Empty)
                .Distinct()
                .ToList();

            var result = await _fieldAdapter.GetAllFieldsAsync(
                harvestYearId,
                [group.Key],
                cropIds: cropIds,
                cropFilter: CropFilter.With_Crop_Id,
                cancellationToken: cancellationToken);

            if (result.IsSuccess) AddFields(result.Value, fieldIndex);
        }
    }

    /// <summary>
    /// One Without_Crop_Id call for every farm whose crop list holds an empty id.
    /// </summary>
    private async Task LoadFieldsWithoutCrop(Guid harvestYearId, IEnumerable<Guid> farmIds, Dictionary<Guid, Field> fieldIndex, CancellationToken cancellationToken)
    {
        if (farmIds == null || !farmIds.Any()) return;

        var result = await _fieldAdapter.GetAllFieldsAsync(
            harvestYearId,
            farmIds.ToList(),
            cropFilter: CropFilter.Without_Crop_Id,
            cancellationToken: cancellationToken);

        if (result.IsSuccess) AddFields(result.Value, fieldIndex);
    }

    /// <summary>
    /// A farm with no loaded fields gets no key; the collectors then add nothing for that farm or
    /// its crops.
    /// </summary>
    private void FinalizeFieldCache(Dictionary<Guid, Field> fieldIndex)
    {
        _fieldsCache = fieldIndex.Values
            .GroupBy(f => f.FarmId)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>
    /// A later field with the same Id overwrites the earlier one.
    /// </summary>
    private static void AddFields(IEnumerable<Field> newFields, Dictionary<Guid, Field> fieldIndex)
    {
        foreach (var field in newFields) fieldIndex[field.Id] = field;
    }

    // ========================================================================
    // COLLECT CONSENTED FARM/FIELD IDS (top-down tree traversal)
    // ========================================================================

    public (HashSet<Guid> Granted, HashSet<Guid> Revoked) CollectFarmIds(RootNode farmTree)
    {
        // The root action seeds one set with every cached farm. Farm nodes then override it; e.g.
        // root Revoke with cache {A, B} and node A Grant give granted {A} and revoked {B}.
        var granted = new HashSet<Guid>();
        var revoked = new HashSet<Guid>();

        if (farmTree.Action == Action.Grant)
        {
            granted.UnionWith(_authorizedFarmsCache);
        }
        else if (farmTree.Action == Action.Revoke)
        {
            revoked.UnionWith(_authorizedFarmsCache);
        }

        foreach (var farmNode in farmTree.FarmNodes.Values)
        {
            if (farmNode.Action == Action.Grant)
            {
                granted.Add(farmNode.Id);
                revoked.Remove(farmNode.Id);
            }
            if (farmNode.Action == Action.Revoke)
            {
                revoked.Add(farmNode.Id);
                granted.Remove(farmNode.Id);
            }
        }

        return (granted, revoked);
    }

    public (HashSet<Guid> Granted, HashSet<Guid> Revoked) CollectFieldIds(RootNode fieldTree)
    {
        // Order is root, farm nodes, crop nodes, then field nodes, so the most specific node wins.
        // Example: root Grant over cached fields {x, y} and field node y Revoke give granted {x}
        // and revoked {y}.
        var granted = new HashSet<Guid>();
        var revoked = new HashSet<Guid>();

        if (fieldTree.Action == Action.Grant)
        {
            granted.UnionWith(_fieldsCache.SelectMany(f => f.Value).Select(f => f.Id));
        }
        else if (fieldTree.Action == Action.Revoke)
        {
            revoked.UnionWith(_fieldsCache.SelectMany(f => f.Value).Select(f => f.Id));
        }

        foreach (var farmNode in fieldTree.FarmNodes.Values)
        {
            CollectFarmNodeFields(farmNode, granted, revoked);
        }

        return (granted, revoked);
    }

    private void CollectFarmNodeFields(FarmNode farmNode, HashSet<Guid> granted, HashSet<Guid> revoked)
    {
        // A Grant or Revoke farm whose farm has no cached fields adds nothing here, but its crop
        // nodes are still visited.
        if (farmNode.Action is Action.Grant or Action.Revoke)
        {
            if (_fieldsCache.TryGetValue(farmNode.Id, out var cachedFields))
            {
                var fieldIds = cachedFields.Select(f => f.Id);

                if (farmNode.Action == Action.Grant)
                {
                    granted.UnionWith(fieldIds);
                    revoked.ExceptWith(fieldIds);
                }
                else
                {
                    revoked.UnionWith(fieldIds);
                    granted.ExceptWith(fieldIds);
                }
            }
        }

        foreach (var cropNode in farmNode.FarmCropNodes.Values)
        {
            CollectFarmCropNodeFields(farmNode.Id, cropNode, granted, revoked);
        }
    }

    private void CollectFarmCropNodeFields(Guid farmId, FarmCropNode cropNode, HashSet<Guid> granted, HashSet<Guid> revoked)
    {
        if (cropNode.Action is Action.Grant or Action.Revoke)
        {
            if (_fieldsCache.TryGetValue(farmId, out var cachedFields))
            {
                // Only fields whose CropId matches exactly are included; a crop node with an
                // empty crop id matches the fields without crop.
                var fieldIds = cachedFields
                    .Where(f => (f.CropId ?? Guid.Empty) == cropNode.CropId)
                    .Select(f => f.Id);

                if (cropNode.Action == Action.Grant)
                {
                    granted.UnionWith(fieldIds);
                    revoked.ExceptWith(fieldIds);
                }
                else
                {
                    revoked.UnionWith(fieldIds);
                    granted.ExceptWith(fieldIds);
                }
            }
        }

        // Field nodes come last and do not need the cache, so their ids enter the sets even when
        // those fields were never loaded.
        foreach (var fieldNode in cropNode.FieldNodes.Values)
        {
            if (fieldNode.Action == Action.Grant)
            {
                granted.Add(fieldNode.Id);
                revoked.Remove(fieldNode.Id);
            }
            else if (fieldNode.Action == Action.Revoke)
            {
                revoked.Add(fieldNode.Id);
                granted.Remove(fieldNode.Id);
            }
        }
    }
}
