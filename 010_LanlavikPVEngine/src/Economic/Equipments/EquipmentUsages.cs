/*
 * Stores equipment usage entries by harvest year and equipment in two dictionaries that Add keeps
 * in step. The flat map, keyed by a HarvestYearIdEquipmentId, serves point lookups. The nested map
 * groups entries by harvest year.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Rules.EquipmentPlanning;

namespace Lanlavik.PV.Engine.Economic.Equipments;

public class EquipmentUsages
{
    private readonly Dictionary<HarvestYearIdEquipmentId, EquipmentActionUse> _items;
    private readonly Dictionary<Guid, Dictionary<Guid, EquipmentActionUse>> _itemsByHyId;

    public EquipmentUsages()
    {
        _items = new Dictionary<HarvestYearIdEquipmentId, EquipmentActionUse>();
        _itemsByHyId = new Dictionary<Guid, Dictionary<Guid, EquipmentActionUse>>();
    }
    
    /// <summary>
    /// Writes both maps. Adding the same equipment twice for one year throws from the inner
    /// dictionary.
    /// </summary>
    public void Add(Guid hyId, Guid equipmentId, EquipmentActionUse item)
    {
        _items.Add(new HarvestYearIdEquipmentId(hyId, equipmentId), item);
        if (!_itemsByHyId.TryGetValue(hyId, out var hyItems))
        {
            hyItems = new Dictionary<Guid, EquipmentActionUse>();
            _itemsByHyId.Add(hyId, hyItems);
        }

        hyItems.Add(equipmentId, item);
    }

    public EquipmentActionUse Get(Guid hyId, Guid equipmentId)
    {
        // A missing pair returns the default value instead of throwing.
        _items.TryGetValue(new HarvestYearIdEquipmentId(hyId, equipmentId), out var item);
        return item;
    }

    /// <summary>
    /// Returns a new empty dictionary for an unknown year, and otherwise the stored inner
    /// dictionary itself.
    /// </summary>
    public IReadOnlyDictionary<Guid, EquipmentActionUse> GetFromHarvestYear(Guid hyId)
    {
        if (!_itemsByHyId.TryGetValue(hyId, out var hyItems))
        {
            return new Dictionary<Guid, EquipmentActionUse>();
        }

        return hyItems;
    }
}
