namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The tables the sync checks of linked data look an entity's references up in (CheckExistingData).</summary>
    public static class CTDef
    {
        public const string Crop = "PV.Crop";

        public const string HarvestYear = "PV.HarvestYear";

        public const string Plot = "PV.Plot";

        public const string ZNTKind = "PV.ZNTKind";
    }

    /// <summary>The key column of PV.Crop.</summary>
    public static class CropCTDef
    {
        public const string CropId = "CropId";
    }

    /// <summary>The key column of PV.HarvestYear.</summary>
    public static class HarvestYearCTDef
    {
        public const string Id = "Id";
    }

    /// <summary>The key column of PV.Plot.</summary>
    public static class PlotCTDef
    {
        public const string Id = "Id";
    }

    /// <summary>The key column of PV.ZNTKind.</summary>
    public static class ZNTKindCTDef
    {
        public const string ZNTKindId = "ZNTKindId";
    }

    /// <summary>The sync concepts under the library's numbering (the same numbers as <see cref="SyncConcept"/>).</summary>
    public enum LibrarySyncConcept
    {
        SupplyEntry = SyncConcept.SupplyEntry
    }

    /// <summary>The tables of the entities a sync check names.</summary>
    public static class EntityName
    {
        public const string PVFarmGroup = "PV.FarmGroup";
    }

    /// <summary>The key columns a sync check names.</summary>
    public static class PropertyName
    {
        public const string Id = "Id";
    }
}
