namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Depreciation of an equipment maintenance: over how many harvest years (none when not depreciated).</summary>
    public class EquipmentMaintenanceDepreciation
    {
        public int? HarvestYearCount { get; set; }
    }
}
