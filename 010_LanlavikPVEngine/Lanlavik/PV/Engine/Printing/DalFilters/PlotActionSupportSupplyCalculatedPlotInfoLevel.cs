/*
 * Lists the calculated plot-level values of a plot action supply that a loader can be asked to
 * produce. The members take implicit values from 0 in declaration order, so
 * ActionSupplyApprovedDose is 0 and UnitSepareparedBySemicolon is 42. Inserting a member anywhere
 * but at the end shifts the value of every member after it.
 */
namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Part of the plot action supply calculated properties a loader computes (values chosen here; not stored).
    /// </summary>
    public enum PlotActionSupportSupplyCalculatedPlotInfoLevel
    {
        ActionSupplyApprovedDose,
        ActionSupplyZNT,
        ApprovedDose,
        Category,
        CultureId,
        DATE_APPRO,
        DarValue,
        DarValueFromFamily,
        DelayBeforeProductEntry,
        Density,
        DistancesZnt,
        EAMUNumber,
        FABRICANT,
        FirstOperationDateLotsList,
        LOT,
        ListOfLots,
        LotNumberSeparatedBySemicolon,
        MaxTreatNumber,
        PARC_APPRO_DAR_MAX_TRAITEMENT,
        PARC_APPRO_DAR_TRAITEMENT,
        PARC_APPRO_DVP,
        PARC_APPRO_EAMU,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE,
        PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_SIEX_CODES,
        POSSIBLE_HARVEST_DATE,
        PlotActionEntryDateSupplyBatchNumber,
        PlotActionSupplyActiveIngredientWithCompositionList,
        PlotActionSupplyActiveIngredientWithQuantityList,
        PlotActionSupplyApplicationMaxNumber,
        PlotActionSupplyBatchNumberList,
        PlotActionSupplyDAR,
        PlotActionSupplyMaxDAR,
        PlotActionSupplyThirdSupplyBatchNumber,
        PlotActionSupportSupply,
        /// <summary>
        /// A separate member from POSSIBLE_HARVEST_DATE: this one is 35 and that one 25, so code
        /// must name the one it means.
        /// </summary>
        PossibleHarvestDate,
        QuantitySepareparedBySemicolon,
        SUPPLIER_BATCH_NUMBERS,
        Substances,
        SubstancesNameAndQuantity,
        SupplierLotNumbers,
        SupplySupplierForNonIFTCriteriaSupply,
        /// <summary>
        /// Last member, value 42; appending new members after it leaves every existing value
        /// unchanged.
        /// </summary>
        UnitSepareparedBySemicolon
    }
}
