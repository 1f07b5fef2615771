using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Values printed once per document (the report's unique fields): who prints and when, the rights and settings
    /// that show or hide parts of the reports, the units and totals of the selection.
    /// </summary>
    public class UniqueFieldsParameters
    {
        /// <summary>
        /// Name of the application printing.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Name of the user printing.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// First and last name of the user printing.
        /// </summary>
        public string UserFullName { get; set; }

        /// <summary>
        /// Date and time the print was asked.
        /// </summary>
        public DateTime DateDemand { get; set; }

        /// <summary>
        /// 1 to print the date and time of the print.
        /// </summary>
        public short SetSystemDateTime { get; set; }

        /// <summary>
        /// 1 to print the page numbers.
        /// </summary>
        public short PageNumberDisplayed { get; set; }

        /// <summary>
        /// Whether the printing date is printed.
        /// </summary>
        public bool IsPrintingDateDisplayed { get; set; }

        /// <summary>
        /// Version of the application (major.minor).
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Activity of the solution.
        /// </summary>
        public string Activity { get; set; }

        /// <summary>
        /// Year of the harvest year printed.
        /// </summary>
        public int HarvestYear { get; set; }

        /// <summary>
        /// Symbol of the currency.
        /// </summary>
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Kind of the user printing.
        /// </summary>
        public UserKind UserKind { get; set; }

        /// <summary>
        /// Kind of customer of the solution.
        /// </summary>
        public CustomerKind CustomerKind { get; set; }

        /// <summary>
        /// Mobility mode of the organism.
        /// </summary>
        public OrganismMobilityMode CurrentOrganismMobilityMode { get; set; }

        /// <summary>
        /// Country the solution is managed for.
        /// </summary>
        public ManagedCountry ManagedCountry { get; set; }

        /// <summary>
        /// 1 when the economic module is available.
        /// </summary>
        public short IsEconomic { get; set; }

        /// <summary>
        /// 1 when the islets are foreign (not French) islets.
        /// </summary>
        public short IsForeignIslet { get; set; }

        /// <summary>
        /// 1 when the islet codes are numeric.
        /// </summary>
        public short IsNumericIsletCode { get; set; }

        /// <summary>
        /// 1 when the user may see the owners.
        /// </summary>
        public short IsRightOwner { get; set; }

        /// <summary>
        /// 1 when the user manages several farms.
        /// </summary>
        public short IsRightMultiFarm { get; set; }

        /// <summary>
        /// 1 when the user manages several farm groups.
        /// </summary>
        public short IsRightMultiFarmGroup { get; set; }

        /// <summary>
        /// 1 when the user may see the islets.
        /// </summary>
        public short IsRightIslet { get; set; }

        /// <summary>
        /// 1 when the user may see the harvests.
        /// </summary>
        public short IsRightHarvest { get; set; }

        /// <summary>
        /// 1 when the user may see the supplies.
        /// </summary>
        public short IsRightSupply { get; set; }

        /// <summary>
        /// 1 when the user may see the soil analyses.
        /// </summary>
        public short IsRightSoilAnalysis { get; set; }

        /// <summary>
        /// 1 when the user may see the fertilization plans.
        /// </summary>
        public short IsRightFertiPlot { get; set; }

        /// <summary>
        /// 1 when the fertilization module is available.
        /// </summary>
        public short IsRightFertiPlotModule { get; set; }

        /// <summary>
        /// 1 when the user may see the farm labors.
        /// </summary>
        public short IsRightFarmLabor { get; set; }

        /// <summary>
        /// 1 when the user may see the farm equipments.
        /// </summary>
        public short IsRightFarmEquipment { get; set; }

        /// <summary>
        /// 1 when the user may see the company equipments.
        /// </summary>
        public short IsRightCompanyEquipment { get; set; }

        /// <summary>
        /// 1 when the user may see the external thirds.
        /// </summary>
        public short IsRightExternalThird { get; set; }

        /// <summary>
        /// 1 when the user may write the CAP declaration.
        /// </summary>
        public short IsRightPac { get; set; }

        /// <summary>
        /// 1 when the untreated zones (ZNT) are managed.
        /// </summary>
        public short IsZNTManaged { get; set; }

        /// <summary>
        /// 1 when the undersown crops are managed.
        /// </summary>
        public short IsUndersownCropsManaged { get; set; }

        /// <summary>
        /// 1 when manure spreading is managed.
        /// </summary>
        public short IsSPEManureManaged { get; set; }

        /// <summary>
        /// 1 when liquid manure spreading is managed.
        /// </summary>
        public short IsSPELiquidManureManaged { get; set; }

        /// <summary>
        /// 1 when other spreading is managed.
        /// </summary>
        public short IsSPEOtherManaged { get; set; }

        /// <summary>
        /// 1 when the actions have an ending date.
        /// </summary>
        public short IsActionEndingDateManaged { get; set; }

        /// <summary>
        /// Whether the grazing dates are managed.
        /// </summary>
        public bool IsGrazingDateManaged { get; set; }

        /// <summary>
        /// Whether the dairy cows grazing pressure is managed.
        /// </summary>
        public bool IsDairyCowsGrazingPressureManaged { get; set; }

        /// <summary>
        /// Number of plots selected.
        /// </summary>
        public int SelectedPlotNumber { get; set; }

        /// <summary>
        /// Number of farms selected.
        /// </summary>
        public int SelectedFarmNumber { get; set; }

        /// <summary>
        /// 1 when the selection holds one farm.
        /// </summary>
        public int HasOneFarmSelected { get; set; }

        /// <summary>
        /// Name of the farm when the selection holds one.
        /// </summary>
        public string UniqueFarmName { get; set; }

        /// <summary>
        /// Name of the crop when the plots selected have one.
        /// </summary>
        public string UniqueCropNameFromPlots { get; set; }

        /// <summary>
        /// Utilised agricultural area of the selection.
        /// </summary>
        public decimal SauSelectionSurface { get; set; }

        /// <summary>
        /// Total area of the plots selected.
        /// </summary>
        public decimal TotalSurfFromPlotsSelected { get; set; }

        /// <summary>
        /// Area unit of the plots.
        /// </summary>
        public string PlotUnit { get; set; }

        /// <summary>
        /// Conversion of the plot area unit.
        /// </summary>
        public decimal UnitConversion { get; set; }

        /// <summary>
        /// Format of the plot areas.
        /// </summary>
        public string PlotSurfaceFormatString { get; set; }

        /// <summary>
        /// Area unit of the cadastral plots.
        /// </summary>
        public string CadastralPlotUnit { get; set; }

        /// <summary>
        /// Conversion of the cadastral plot area unit.
        /// </summary>
        public decimal CadastralPlotUnitConversion { get; set; }

        /// <summary>
        /// Format of the cadastral plot areas.
        /// </summary>
        public string CadastralPlotSurfaceFormatString { get; set; }

        /// <summary>
        /// Area unit of the spreading units.
        /// </summary>
        public string SpreadingUnitUnit { get; set; }

        /// <summary>
        /// Conversion of the spreading unit area unit.
        /// </summary>
        public decimal SpreadingUnitUnitConversion { get; set; }

        /// <summary>
        /// Format of the spreading unit areas.
        /// </summary>
        public string SpreadingUnitSurfaceFormatString { get; set; }

        /// <summary>
        /// Unit of the drench volumes.
        /// </summary>
        public string DrenchVolumeUnit { get; set; }

        /// <summary>
        /// Conversion of the drench volume unit.
        /// </summary>
        public decimal DrenchVolumeUnitConversion { get; set; }

        /// <summary>
        /// Area unit conversion of each kind of document.
        /// </summary>
        public Dictionary<DocumentKinds, decimal> DicUnitConversionFromDocumentKinds { get; set; } = new Dictionary<DocumentKinds, decimal>();

        /// <summary>
        /// Area unit of each kind of document.
        /// </summary>
        public Dictionary<DocumentKinds, string> DicPlotUnitFromDocumentKinds { get; set; } = new Dictionary<DocumentKinds, string>();

        /// <summary>
        /// Codes of the fertilization methods of each farm.
        /// </summary>
        public Dictionary<Guid, List<string>> DicFertiFormulaFromFarmId { get; set; }

        /// <summary>
        /// 1 when a plot of the selection uses the north of France method.
        /// </summary>
        public short HasNFFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany method.
        /// </summary>
        public short HasBRETFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany GREN field crops method.
        /// </summary>
        public short HasGBRETGCFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany GREN grassland method.
        /// </summary>
        public short HasGBRETPrairieFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany GREN industrial vegetables method.
        /// </summary>
        public short HasGBRETLegIndusFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany GREN flat-rate method.
        /// </summary>
        public short HasGBRETForfaitaireFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Brittany GREN catch crop method.
        /// </summary>
        public short HasGBRETDerobeeFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Upper Normandy method.
        /// </summary>
        public short HasHNORMANDIEFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the straw cereals method.
        /// </summary>
        public short HasCAPSWFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the south-west maize method.
        /// </summary>
        public short HasMSWFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Lorraine method.
        /// </summary>
        public short HasLORFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Rhone-Alpes maize method.
        /// </summary>
        public short HasMRAFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses the Poitou-Charentes method.
        /// </summary>
        public short HasPCNFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses a grassland method.
        /// </summary>
        public short HasCAUPrairieFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot has no fertilization plan.
        /// </summary>
        public short HasPlotWithoutFertiPlot { get; set; }

        /// <summary>
        /// 1 when a plot uses a flat-rate dose.
        /// </summary>
        public short HasAutreFFertiPlot { get; set; }

        /// <summary>
        /// 1 when the actions selected belong to one farm.
        /// </summary>
        public int IsActionSelectionHasOneFarm { get; set; }

        /// <summary>
        /// Name of that farm.
        /// </summary>
        public string ActionSelectionUniqueFarmName { get; set; }

        /// <summary>
        /// Area of the actions selected.
        /// </summary>
        public decimal ActionSelectionSurface { get; set; }

        /// <summary>
        /// Realized yield of the actions selected.
        /// </summary>
        public decimal ActionSelectionRealizedYield { get; set; }

        /// <summary>
        /// Unit of that yield.
        /// </summary>
        public string ActionSelectionRealizedYieldUnit { get; set; }

        /// <summary>
        /// Conversion of that unit.
        /// </summary>
        public decimal ActionSelectionRealizedYieldUnitConversion { get; set; }

        /// <summary>
        /// Number of vine feet of the actions selected.
        /// </summary>
        public decimal ActionSelectionRealVineFeetNumber { get; set; }

        /// <summary>
        /// Whether the supplies were used as their label says.
        /// </summary>
        public bool RespectSupplyLabel { get; set; }

        /// <summary>
        /// Name of the import printed.
        /// </summary>
        public string ImportName { get; set; }

        /// <summary>
        /// File of the import.
        /// </summary>
        public string ImportFileName { get; set; }

        /// <summary>
        /// Report of the import.
        /// </summary>
        public string ImportStatut { get; set; }

        /// <summary>
        /// 1 when several files were imported.
        /// </summary>
        public short IsImportMultiSelectedFiles { get; set; }

        /// <summary>
        /// Name of the export printed.
        /// </summary>
        public string ExportName { get; set; }

        /// <summary>
        /// File of the export.
        /// </summary>
        public string ExportFileName { get; set; }

        /// <summary>
        /// Report of the export.
        /// </summary>
        public string ExportStatut { get; set; }

        /// <summary>
        /// Report of the customer migration.
        /// </summary>
        public string MigrationStatut { get; set; }

        /// <summary>
        /// 1 when the print was launched from the TMC.
        /// </summary>
        public short IsFromTMCLaunched { get; set; }
    }
}
