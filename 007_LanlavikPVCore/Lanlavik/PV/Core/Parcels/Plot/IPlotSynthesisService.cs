/*
 * Computes and loads plot synthesis data from a PlotFilter. This covers economic items per crop
 * and year, current and previous harvest cockpit items for a farm, TFI and yield evolution per
 * crop, operation items for a harvest year, and their legend. It also loads and updates the
 * synthesis settings.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service PlotSynthesisService
    /// </summary>
    public interface IPlotSynthesisService
    {
        /// <summary>
        /// Has the same parameters as LoadCropEconomicItems below, including the hasEconomicModule
        /// flag.
        /// </summary>
        BusinessResult<CropEconomicItemCollection> ComputeEconomicData(PlotFilter filter, Guid yearId, bool hasEconomicModule);

        BusinessResult<List<HarvestCockpitItem>> ComputePreviousHarvestData(Guid farmId, PlotFilter currentPlotFilter);

        BusinessResult<List<HarvestCockpitItem>> ComputeHarvestData(Guid farmId, PlotFilter plotFilter);

        BusinessResult<CropEconomicItemCollection> LoadCropEconomicItems(PlotFilter filter, Guid yearId, bool hasEconomicModule);

        BusinessResult<CropTFICollection> LoadCropTFIs(PlotFilter filter);

        BusinessResult<CropYieldEvolutionCollection> LoadCropYieldEvolutions(PlotFilter filter);

        BusinessResult<PlotSynthesisSettings> LoadPlotSynthesisSettings();

        BusinessResult UpdatePlotSynthesisSettings(PlotSynthesisSettings plotSynthesisSettings);

        /// <summary>
        /// Both conversion factors are decimals supplied by the caller, so unit conversion is
        /// decided outside this call.
        /// </summary>
        BusinessResult<OperationItemHarvestYear> LoadOperationItemHarvestYear(PlotFilter filter, decimal yieldUnitConversion, decimal plotUnitConversion);

        BusinessResult<List<OperationItemLegend>> LoadOperationItemLegend();
    }
}
