namespace Lanlavik.PV.Common.Map
{
    /// <summary>Kind of the business kind of a map sheet (PV.SheetBusinessKind.SheetBusinessKindKindId).</summary>
    public enum SheetBusinessKindKind
    {
        Undefined = 0,
        FertilizingPlot = 1,
        CropPlot,
        PastoralSheet,
        SIE,
        PlotArea,
        CustomizedArea,
        CustomizedEnvironmental,
        SPEPlot,
        AreaSpeManure,
        AreaSpeLiquidManure,
        AreaSpeOther,
        NatureZone,
        Voiries,
        Plantations,
        Crue,
        ParcelsALRARIX,
        Isolement,
        ANC,
        ParcelsAttribuees,
        AutoconsistanceCarte,
        ControleManuelParcellaire,
        Other,
        Production,
        TechnicalParcel,
        /// <summary>The sheet of the spreading units (their label variables include the spreading-unit characteristics).</summary>
        SpreadingUnit
    }
}
