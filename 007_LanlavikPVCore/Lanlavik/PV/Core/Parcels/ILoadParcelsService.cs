/*
 * Loads the lookup data used to edit parcels. This covers islets, plots, main plots, cadastral
 * plots, crop and cover reference lists, OAD and PAC specifications, and action summaries. Calls
 * come in two styles. Newer ones return BusinessResult<T>. Older ones return the collection
 * directly and hand back the outcome through an out BusinessResult. A caller must read the out
 * value, because the returned collection alone does not show whether the load failed.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// Contrat du service LoadParcelsService
    /// </summary>
    public interface ILoadParcelsService
    {
        BusinessResult<List<LookupIslet>> LoadIslets(LookupIsletFilter filter);

        LookupDestructionModeCollection LoadDestructionModes(out BusinessResult businessResult);

        LookupResiduesCollection LoadResidues(out BusinessResult businessResult);

        LookupPVPlotKindCollection LoadPVPlotKinds(out BusinessResult businessResult);

        LookupRegrowthCollection LoadRegrowths(out BusinessResult businessResult);

        BusinessResult<LookupSowingKindCollection> LoadSowingKinds();

        /// <summary>
        /// Like the other out-style loaders, the collection is the return value and the outcome is
        /// only in br.
        /// </summary>
        LookupCropDestinationCollection LoadCropDestinations(LookupCropDestinationFilter filter, out BusinessResult br);

        LookupSurfaceCollection LoadSurfaces(LookupSurfaceFilter filter, out BusinessResult br);

        /// <summary>
        /// Takes the same LookupPlotFilter as LoadPlots but wraps a plain List in a BusinessResult
        /// instead of returning a LookupPlotCollection with an out result.
        /// </summary>
        BusinessResult<List<LookupPlot>> LoadPlotsBr(LookupPlotFilter parameters);

        LookupPlotCollection LoadPlots(LookupPlotFilter parameters, out BusinessResult businessResult);

        /// <summary>
        /// Besides the plots and the result, this call also sets blockNumber through an out
        /// parameter, so one call yields three values.
        /// </summary>
        LookupPlotCollection LoadPlotsByBlock(LookupPlotFilter parameters, out int blockNumber, out BusinessResult businessResult);

        LookupPlotKindCollection LoadPlotKinds(out BusinessResult businessResult);

        LookupMainPlotCollection LoadMainPlots(LookupPlotFilter parameters, out BusinessResult businessResult);

        BusinessResult<LookupOADFertilizingCollection> LoadOADFertilizings(LookupOADFertilizingFilter filter);

        BusinessResult<LookupOADPhytoCollection> LoadOADPhyto(LookupOADPhytoFilter filter);

        BusinessResult<LookupPACSpecificationCollection> LoadPACSpecifications(LookupPACSpecificationFilter filter);

        /// <summary>
        /// Unlike the other members, this one takes the Connect and the BusinessResult as ordinary
        /// parameters. The caller therefore supplies both the connection and the result object to
        /// be filled. The returned map is keyed by a pair of Guids, and each key holds a list of
        /// plot ids.
        /// </summary>
        Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> GetPlotIdsSortedByHarvestYearFarm(List<Guid> plotIds, Connect connect, BusinessResult businessResult);

        BusinessResult<LookupCadastralPlotCollection> LoadCadastralPlots(LookupCadastralPlotFilter lookupCadastralPlotFilter);

        BusinessResult<LookupProtectionKindCollection> LoadProtectionKinds(LookupProtectionKindFilter filter);

        BusinessResult<LookupIrrigationKindCollection> LoadIrrigationKinds(LookupIrrigationKindFilter filter);

        BusinessResult<LookupAdviceModeCollection> LoadAdviceModes(LookupAdviceModeFilter filter);

        BusinessResult<LookupSpecificAreaKindCollection> LoadSpecificAreaKinds(LookupSpecificAreaKindFilter filter);

        BusinessResult<LookupSensitiveAreaCollection> LoadSensitiveAreaKinds(LookupSensitiveAreaKindFilter filter);

        BusinessResult<LookupSIECropCollection> LoadSIECrops(LookupSIECropFilter filter);

        BusinessResult<List<LookupSIEKind>> LoadSIEKinds(LookupSIEKindFilter filter);

        BusinessResult<List<LookupIAEKind>> LoadIAEKinds(LookupIAEKindFilter filter);

        BusinessResult<LookupPACAssociatedPlotSpecificationCollection> LoadPACAssociatedPlotSpecifications(LookupPACAssociatedPlotSpecificationFilter filter);

        BusinessResult<List<LookupZDHDensity>> LoadZDHDensities(LookupZDHDensityFilter filter);

        BusinessResult<List<LookupNaming>> LoadNamings(LookupNamingFilter filter);

        LookupCutKindCollection LoadCutKinds(out BusinessResult businessResult);

        BusinessResult<LookupGrassingKindCollection> LoadGrassingKinds();

        LookupTrellisingKindCollection LoadTrellisingKinds(out BusinessResult businessResult);

        BusinessResult<IEnumerable<LookupIsletPACMotivation>> LoadIsletPACMotivations(LookupIsletPACMotivationFilter lookupIsletPACMotivationFilter);

        /// <summary>
        /// farmlaborId is nullable, while plot and harvest year are required.
        /// </summary>
        BusinessResult<IEnumerable<ActionSummary>> LoadActionSummaries(Guid plotId, Guid harvestYearId, Guid? farmlaborId);

        BusinessResult<LookupAgriculturalActivityDetailCollection> LoadAgriculturalActivityDetails();

        BusinessResult<List<LookupCoverKind>> LoadCoverKinds();

        BusinessResult<List<LookupGrassCoverActivity>> LoadGrassCoverActivities(LookupGrassCoverActivityFilter filter);

        /// <summary>
        /// Returns one bool for the whole set of plot ids, not one value per plot.
        /// </summary>
        BusinessResult<bool> HasAction(IEnumerable<Guid> plotIds);
    }
}
