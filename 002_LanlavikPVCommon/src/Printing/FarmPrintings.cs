namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of farms the farm print screens offer (farm sheets, balances, declarations, analyses), each tied to its
    /// document code by the printers. The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1, None 0.
    /// </summary>
    public enum FarmPrintings
    {
        None = 0,
        AllFarms = 1,
        AssignedToAtLeastOneSelectedRotation = 2,
        AverageLivestockPrinting = 3,
        CarbonBalanceOffFarmSupply = 4,
        CarbonBalanceSpreadingAction = 5,
        CarbonBalanceVerticalSupply = 6,
        EconomicFarmAnalysis = 7,
        EconomicFarmSynthesis = 8,
        EffluentStockPrinting = 9,
        EnvironmentalIndicatorsPrinting = 10,
        Farm = 11,
        FertilizationAdviceEnvironnementPlan = 12,
        FodderBalancePrinting = 13,
        Fodderbalance = 14,
        GHGOffFarmBalance = 15,
        GHGVerticalBalance = 16,
        HighEnvironnementalValuePrinting = 17,
        NFluxDeclarationPrinting = 18,
        NitrogenStatementPMGAction = 19,
        NitrogenStatementPMGSupply = 20,
        NoFarm = 21,
        PACDeclarationPrinting = 22,
        PACDiagnosisPrinting = 23,
        PACEcoPlanPrinting = 24,
        PER = 25,
        PERPrinting = 26,
        ProductionSystem = 27,
        PurchaseReport = 28,
        PurchaseReportPrinting = 29,
        QualityControlFarmAnalysis = 30,
        SelectedFarms = 31,
        SelectionPage = 32
    }
}
