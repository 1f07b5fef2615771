namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Which calculated column of the supplies of plot actions a print asks the data loader for (one per loader call).
    /// </summary>
    public enum PlotActionSupportSupplyCalculatedPlotInfoLevel
    {
        Density,
        CultureId,
        ActionSupplyApprovedDose,
        ActionSupplyZNT,
        PlotActionSupplyDAR,
        PlotActionSupplyApplicationMaxNumber,
        PlotActionSupplyMaxDAR,
        PlotActionSupplyActiveIngredientWithCompositionList,
        PlotActionSupplyBatchNumberList,
        PlotActionEntryDateSupplyBatchNumber,
        PlotActionSupplyThirdSupplyBatchNumber,
        PlotActionSupplyActiveIngredientWithQuantityList,
        EAMUNumber,
        DelayBeforeProductEntry,
        SupplySupplierForNonIFTCriteriaSupply,
        PossibleHarvestDate,
        Substances,
        SubstancesNameAndQuantity,
        ListOfLots,
        FirstOperationDateLotsList,
        SupplierLotNumbers,
        PlotActionSupportSupply,
        ApprovedDose,
        Category,
        DistancesZnt,
        PARC_APPRO_DAR_TRAITEMENT,
        PARC_APPRO_DAR_MAX_TRAITEMENT,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_SIEX_CODES,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE,
        MaxTreatNumber,
        LOT,
        DATE_APPRO,
        SUPPLIER_BATCH_NUMBERS,
        PARC_APPRO_EAMU,
        PARC_APPRO_DVP,
        FABRICANT,
        POSSIBLE_HARVEST_DATE
    }
}
