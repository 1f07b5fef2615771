/*
 * Builds the next-year copy of one plot during parcel generation, along with the crop-loading and
 * field-reset helpers that copy uses. CreateNewPlot deep-copies the source plot and shifts its
 * plot kind by the year delta. It drops intercrops that are not carried over, gives the copy a new
 * id and records the source-to-copy id pair in the shared dictionaries, then runs each Update
 * step, whose order matters. The caller supplies the surface unit from LoadPlotUnit, plus a
 * plotsToAdd list that collects every (source, copy) pair. The crop helpers share a Guid-to-Crop
 * cache dictionary that LoadCrops fills only with ids it does not already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Input Plot Service
    /// </summary>
    public partial class InputPlotService : ServiceBase, IInputPlotService {
        #region Utility Methods

        /// <summary>
        /// Creates a new plot.
        /// </summary>
        /// <param name="sourcePlot">The source plot.</param>
        /// <param name="plotsToAdd">The plots to add.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="isPERManaged">if set to <c>true</c> [is per managed].</param>
        /// <param name="mainPlotsDictionnary">The main plots dictionary.</param>
        /// <param name="plotUnit">Unit associated with the plot surface.</param>
        private static void CreateNewPlot(Common.Parcels.Plot.Plot sourcePlot,
                                          List<Tuple<Common.Parcels.Plot.Plot, Common.Parcels.Plot.Plot>> plotsToAdd,
                                          ParcelsGenerationParameters parameters,
                                          bool isPERManaged,
                                          Dictionary<Guid?, Guid?> mainPlotsDictionnary,
                                          Unit plotUnit, 
                                          Dictionary<Guid, Guid> plotMapObjectIdAssociations,
                                          List<Guid> availableCadastralPlotIds)
        {
            // Preparation dupliquée stockée en DB
            Common.Parcels.Plot.Plot destinationPlot = sourcePlot.DeepCopy();

            // The kind is shifted on the copy before anything else, so every later decision in
            // this method works on the destination kind, not the source kind.
            UpdatePlotKind(destinationPlot, parameters);

            // The kind is read again after UpdatePlotKind. The stored integer id is turned to text
            // and parsed back into the PVPlotKinds enum.
            var plotKind = destinationPlot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture).EnumValueOf<PVPlotKinds>();
            // On supprime les parcelles intercrop du résultat emvoyé dans les retouches si :
            // - On prend le type de culture 'Not repeat' (IsCropKept=0)
            // - La par celle est de type destination (InterCrop)
            // - et (
            //          La culture etait annuelle
            //          OU la culture etait Pérenne, non implantée (datemin année n) et était détruite avant N+1
            //    )
            if (parameters.ParcelsGenerationSettings.IsCropsKept == CropsKept.None && plotKind == PVPlotKinds.PlotIntercrop)
            {
                // (
                //          OU la culture etait Pérenne, non implantée (datemin année n) et était détruite avant N+1
                //    )
                if (!(sourcePlot.PlotCrop.IsCropPerennial != False && !(sourcePlot.PlotCrop.DestructionDate < new DateTime(parameters.HarvestYearDestination.YearId, 1, 1))))
                {
                    // With crops not kept, a destination intercrop is dropped when its source crop
                    // is annual or was destroyed before 1 January of the destination year. A
                    // perennial with a null DestructionDate is kept, because the lifted comparison
                    // with null is false.
                    plotKind = PVPlotKinds.NoPlot;
                }
            }

            // A dropped plot, or one that was already NoPlot, leaves no trace: it gets no id, no
            // dictionary entry and no entry in plotsToAdd.
            if (plotKind == PVPlotKinds.NoPlot) return;

            // The new id is set before the Update steps, because UpdatePlotDataCharacteristics
            // re-links its rows to this id.
            destinationPlot.Id = Guid.NewGuid();
            // Dictionary.Add throws on a repeated key, so each source plot can be turned into a
            // copy only once per parameters object.
            parameters.CreatePlotsDictionnary.Add(sourcePlot.Id, destinationPlot.Id);

            if (plotKind == PVPlotKinds.PlotMain)
            {
                // The main-plot pair is recorded before UpdatePlotCrop, which receives this
                // dictionary and can therefore see the current plot's own mapping.
                mainPlotsDictionnary.Add(sourcePlot.Id, destinationPlot.Id);
            }


            // This is the same annual-or-destroyed test as the intercrop drop above, applied to
            // main plots. Example: destination year 2025, a perennial destroyed on 2024-11-03,
            // crops not kept, gives true, so crop-related data is reset on the copy.
            bool doResetCropsRelatedDatas =
                // - On prend le type de culture 'Not repeat' (IsCropKept=0)
                parameters.ParcelsGenerationSettings.IsCropsKept == CropsKept.None 
                // - La par celle est de type destination (Main)
                && plotKind == PVPlotKinds.PlotMain 
                // - et (La culture etait annuelle OU La culture etait Pérenne, non implantée (datemin année n) et était détruite avant N+1) )
                && (
                (destinationPlot.PlotCrop.IsCropPerennial == False) 
                || (destinationPlot.PlotCrop.DestructionDate < new DateTime(parameters.HarvestYearDestination.YearId, 1, 1))
                );

            // The reset flag is passed to the description, crop, surface and characteristic steps,
            // so all of them agree on whether the crop data is cleared.
            UpdatePlotDescription(sourcePlot, destinationPlot, parameters, doResetCropsRelatedDatas);
            UpdatePlotCrop(sourcePlot, destinationPlot, parameters, mainPlotsDictionnary, doResetCropsRelatedDatas);
            if (isPERManaged)
            {
                // PER data is only touched when the caller says PER is managed; otherwise the
                // deep-copied PlotPER is left as it is.
                UpdatePlotPER(destinationPlot, parameters);
            }
            UpdatePlotImage(destinationPlot, parameters);
            // This runs after UpdatePlotCrop so that the dates it recalculates from the source
            // year and destination year are the ones the crop step has already set. It also uses
            // the solution's country code.
            PlotRule.CalculateCopiedPlotDate(destinationPlot.PlotCrop, parameters.SourceYearId, parameters.HarvestYearDestination.YearId, FunctionManagerServerHelper.GetSolutionCountryCode()); //PDC-55

            // The destinations in plotsToAdd are projected before this plot is appended below, so
            // the map update sees only the copies made earlier, not this one.
            UpdatePlotMap(sourcePlot,destinationPlot, plotMapObjectIdAssociations, plotsToAdd.Select(item => item.Item2));
            // PlotCadastralPlots must be non-null here, since UpdatePlotCadastralPlots enumerates
            // it without a check.
            UpdatePlotCadastralPlots(destinationPlot, availableCadastralPlotIds);
            // This only has an effect when the reset flag is set and a unit was loaded;
            // LoadPlotUnit loads one only when crops are not kept.
            UpdatePlotSurfaces(destinationPlot, plotUnit, doResetCropsRelatedDatas);
            PlotRule.InitializeManureDeposit(destinationPlot);
            UpdatePlotMileos(destinationPlot);
            // The field-book data is cleared here. The crop kind and covers survive only when
            // every crop is kept.
            UpdateCuadernoDeCampo(destinationPlot, parameters.ParcelsGenerationSettings.IsCropsKept);
            UpdatePlotDataCharacteristics(destinationPlot, doResetCropsRelatedDatas);
            // The result objects are replaced only for main and intercrop copies; other kinds keep
            // the results copied from the source.
            UpdatePlotResults(destinationPlot, plotKind);

            // The tuple holds a reference to destinationPlot, so the PtAnalysis step below still
            // reaches the stored copy even though it runs after the add.
            plotsToAdd.Add(Tuple.Create(sourcePlot, destinationPlot));

            UpdatePlotPtAnalysis(sourcePlot, destinationPlot);

        }

        /// <summary>
        /// The analysis is cloned from the source plot rather than taken from the deep copy. A null
        /// source analysis leaves whatever the deep copy produced.
        /// </summary>
        private static void UpdatePlotPtAnalysis(Common.Parcels.Plot.Plot sourcePlot, Common.Parcels.Plot.Plot newPlot)
        {
            if (sourcePlot.PlotPtAnalysis == null)
                return;

            newPlot.PlotPtAnalysis = sourcePlot.PlotPtAnalysis.Clone();
        }

        /// <summary>
        /// Each of the six nutrient results is replaced with a fresh PlotResult. PlotDescription is
        /// assumed to be non-null for main and intercrop plots.
        /// </summary>
        private static void UpdatePlotResults(Common.Parcels.Plot.Plot newPlot, PVPlotKinds pvPlotKind)
        {
            if (pvPlotKind == PVPlotKinds.PlotMain || pvPlotKind == PVPlotKinds.PlotIntercrop)
            {
                newPlot.PlotDescription.PlotNResult = new PlotResult();
                newPlot.PlotDescription.PlotPResult = new PlotResult();
                newPlot.PlotDescription.PlotKResult = new PlotResult();
                newPlot.PlotDescription.PlotMGResult = new PlotResult();
                newPlot.PlotDescription.PlotCaOResult = new PlotResult();
                newPlot.PlotDescription.PlotSResult = new PlotResult();
            }
        }
        /// <summary>
        /// Characteristics rows carry the owning plot id in DataId, so they must follow the id that
        /// CreateNewPlot has just regenerated.
        /// </summary>
        private static void UpdatePlotDataCharacteristics(Common.Parcels.Plot.Plot destinationPlot, bool doResetCropsRelatedDatas)
        {

            // A null or empty list is left as it is, including a null list in the reset case.
            if (destinationPlot.DataCharacteristics.IsNullOrEmpty()) return;

            // On reset, the copied characteristics are replaced with an empty list instead of
            // being re-linked.
            if (doResetCropsRelatedDatas)
            {
                destinationPlot.DataCharacteristics = new List<DataCharacteristic>();
                return;
            }
            //The plot id changes so the link also
            foreach (var dataCharacteristic in destinationPlot.DataCharacteristics)
            {
                dataCharacteristic.DataId = destinationPlot.Id;
            }
        }

        /// <summary>
        /// The deep-copied PlotMileos data is never carried to the new plot.
        /// </summary>
        private static void UpdatePlotMileos(Common.Parcels.Plot.Plot destinationPlot)
        {
            destinationPlot.PlotMileos = null;
        }

        /// <summary>
        /// The aggregated description fields are always cleared. The CuadernoPlot data is cleared
        /// too, and only its crop kind and cover kinds can be restored.
        /// </summary>
        private static void UpdateCuadernoDeCampo(Common.Parcels.Plot.Plot destinationPlot, short isCropKept)
        {
            //PDC-200:[Géné] Gérer les nouveaux champs agrégés 
            if (destinationPlot.PlotDescription != null)
            {
                // These fields are cleared whatever the crops-kept setting is; SpecificAreaKindId
                // is set to None rather than null.
                destinationPlot.PlotDescription.AdviceModeId = null;
                destinationPlot.PlotDescription.SpecificAreaKindId = (int)SpecificAreaKinds.None;
                destinationPlot.PlotDescription.WaterPointDistance = null;
                destinationPlot.PlotDescription.WaterPointName = string.Empty;
                destinationPlot.PlotDescription.IsWaterPointIncluded = null;
            }

            if (destinationPlot.CuadernoPlot != null)
            {
                // The crop kind and cover list are read before Clear, so they can be put back
                // afterwards when all crops are kept.
                CuadernoCropKind cuadernoCropKind = destinationPlot.CuadernoPlot.CuadernoCropKind;
                List<short> coverKindIds = destinationPlot.CuadernoPlot.CoverKindIds;
                destinationPlot.CuadernoPlot.Clear();
                // PDCSP-381 [SP-4.0.0-TI] Si on prend toutes conservées, on doit conserver le type de culture et les couverts
                if (isCropKept == Common.Parcels.CropsKept.All)
                {
                    // Only CropsKept.All restores these values; None and any other setting leave
                    // them as Clear left them.
                    destinationPlot.CuadernoPlot.CuadernoCropKind = cuadernoCropKind;
                    destinationPlot.CuadernoPlot.CoverKindIds = coverKindIds;
                }
            }
        }

        /// <summary>
        /// Returns false only when the hectare-unit load fails. plotUnit stays null whenever crops
        /// are kept in any form, and callers must accept that null.
        /// </summary>
        private static bool LoadPlotUnit(ParcelsGenerationParameters parameters, BusinessResult<PlotCollection> businessResult,
                                         out Unit plotUnit)
        {
            plotUnit = null;
            // The hectare unit is needed only when crops are not kept, because that is the only
            // setting under which surfaces get reset.
            if (parameters.ParcelsGenerationSettings.IsCropsKept == CropsKept.None)
            {
                BusinessResult subBusinessResult;
                plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(Common.Parcels.PlotKindSurfaceUnitType.Hectare, null, out subBusinessResult);
                businessResult.Merge(subBusinessResult);
                // The sub-result is merged first, so a failure reported by the unit service
                // appears in the caller's result before false is returned.
                if (!businessResult.IsSuccess)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only SurfaceUnitId is switched to the loaded unit; the surface values on the copy are
        /// not changed here.
        /// </summary>
        private static void UpdatePlotSurfaces(Common.Parcels.Plot.Plot destinationPlot, Unit plotUnit, bool doResetCropsRelatedDatas)
        {
            // Both conditions are needed: without a reset the copied unit is kept, and a null unit
            // means none was loaded.
            if (doResetCropsRelatedDatas && plotUnit != null)
            {
                if (destinationPlot.PlotSurfaces != null)
                    destinationPlot.PlotSurfaces.SurfaceUnitId = plotUnit.Id;
            }
        }

        /// <summary>
        /// Fills the shared crops cache with any ids it does not yet hold, so repeated calls across
        /// plot batches hit the database only for new ids.
        /// </summary>
        public static void LoadCrops(IEnumerable<Guid> cropIds, Dictionary<Guid, Crop> crops, ConnectBase conn, BusinessResult br)
        {
            // The HashSet removes duplicate ids before the query. Crops hidden from lists are
            // included, because plots can still reference them.
            CropFilter cropFilter = new CropFilter { Ids = new HashSet<Guid>(cropIds.Where(id => !crops.ContainsKey(id))), LoadingLevel = LoadingLevel.Medium, DisplayOnlyVisibleInList = false };
            // Returning early here avoids running a query with an empty id set.
            if (cropFilter.Ids.Count == 0)
                return;

            // Loaded crops are added under their Id value, which SetCropFromCrop and the yield
            // setters later use as the lookup key.
            foreach (var cropToAdd in CropDalService.LoadCrops(cropFilter, conn, br))
            {
                crops.Add(cropToAdd.Id.Value, cropToAdd);
            }
        }

        /// <summary>
        /// Copies crop defaults onto the plot crops. FertiCropId is copied for every plot that has
        /// a crop. The other fields and the dates are taken from the crop and rebuilt in
        /// harvestYear, and only for plot crops marked annual.
        /// </summary>
        private static void SetCropFromCrop(IList<Common.Parcels.Plot.Plot> plots, int harvestYear, string country, Dictionary<Guid, Crop> crops, Connect connect, BusinessResult br)
        {
            // An empty list returns before LoadCrops is called.
            if (plots.Count == 0) return;

            // The cache is filled first, so the dictionary lookup below finds each plot's crop
            // without a query per plot.
            LoadCrops(plots.Where(item => !item.PlotCrop.CropId.IsNullOrEmpty()).Select(item => item.PlotCrop.CropId.Value), 
                        crops, connect, br);

            //for each plot, update PlotCrop if CropId is not null
            foreach (PlotCrop plotCrop in plots.Select(plot => plot.PlotCrop))
            {
                // Plots with no crop id keep every copied crop field as it is.
                if (!plotCrop.CropId.IsNullOrEmpty())
                {
                    Crop crop = crops[plotCrop.CropId.Value];
                    plotCrop.FertiCropId = crop.CropDescription.FertiCropId;
                    //we ignore annual and perennial information if plot crop is perennial
                    if (plotCrop.IsCropPerennial == False)
                    {
                        // These fields are overwritten only on annual plot crops; perennial plot
                        // crops keep their own agronomic values.
                        plotCrop.ResiduesId = crop.CropDescription.ResiduesId;
                        plotCrop.RegrowthId = crop.CropDescription.RegrowthId;
                        plotCrop.CropDestinationId = crop.CropDescription.CropDestinationId;

                        // Each yield and unit is taken from the crop only when the crop has one (a
                        // yield of zero or more, a unit that is non-empty); otherwise the plot
                        // keeps its existing value.
                        if (crop.CropDescription.ObjectiveYield >= decimal.Zero)
                            plotCrop.ObjectiveYield = crop.CropDescription.ObjectiveYield;
                        if (!crop.CropDescription.YieldUnitId.IsNullOrEmpty())
                            plotCrop.YieldUnitId = crop.CropDescription.YieldUnitId;
                        if (crop.CropDescription.ResidueYield >= decimal.Zero)
                            plotCrop.ResidueYield = crop.CropDescription.ResidueYield;
                        if (!crop.CropDescription.ResidueYieldUnitId.IsNullOrEmpty())
                            plotCrop.ResidueYieldUnitId = crop.CropDescription.ResidueYieldUnitId;
                        // The perennial flag is itself replaced from the crop, so a plot crop can
                        // stop being treated as annual after this call.
                        plotCrop.IsCropPerennial = crop.CropDescription.IsPerennial;
                        plotCrop.AttachmentKind = crop.CropDescription.BotanicalSpecies.AttachmentKind;

                        const byte False = 0;
                        // The locks are cleared so that the dates computed below are used.
                        plotCrop.IsSowingDateLocked = False; //false
                        plotCrop.IsHarvestingDateLocked = False; //false
                        plotCrop.IsSowingDateLocked = False; //false

                        // A crop's estimated sowing date is rebuilt in harvestYear through
                        // PlotRule.UpdateDateWithCheckFebruary29 and sets both the estimated and
                        // the actual sowing date.
                        if (crop.CropDescription.EstimatedSowingDate.HasValue)
                        {
                            DateTime updatedSowingDate = PlotRule.UpdateDateWithCheckFebruary29(crop.CropDescription.EstimatedSowingDate.Value, harvestYear);
                            plotCrop.EstimatedSowingDate = updatedSowingDate;
                            plotCrop.SowingDate = updatedSowingDate;
                        }
                        else
                        {
                            // With no crop date, only the estimated sowing date gets the country
                            // default; the actual SowingDate keeps its copied value.
                            plotCrop.EstimatedSowingDate = PlotRule.GetDefaultSowingDate(harvestYear, country);
                        }

                        // Harvest follows the same rule as sowing: a crop date sets both fields,
                        // and a missing one sets only the estimated date from the default.
                        if (crop.CropDescription.EstimatedHarvestDate.HasValue)
                        {
                            DateTime updatedHarvestDate = PlotRule.UpdateDateWithCheckFebruary29(crop.CropDescription.EstimatedHarvestDate.Value, harvestYear);
                            plotCrop.EstimatedHarvestingDate = updatedHarvestDate;
                            plotCrop.HarvestingDate = updatedHarvestDate;
                        }
                        else
                        {
                            // Unlike the sowing default, this default does not depend on the
                            // country.
                            plotCrop.EstimatedHarvestingDate = PlotRule.GetDefaultHarvestingDate(harvestYear);
                        }

                        // The full dates are compared. If sowing is on the same day as
                        // harvest or later, sowing moves back one year. For example, sowing
                        // 2025-10-01 and harvest 2025-07-15 give sowing 2024-10-01.
                        if (plotCrop.EstimatedSowingDate >= plotCrop.EstimatedHarvestingDate)
                        {
                            plotCrop.EstimatedSowingDate = PlotRule.UpdateDateWithCheckFebruary29(plotCrop.EstimatedSowingDate.Value, plotCrop.EstimatedSowingDate.Value.Year - 1);
                            // The actual sowing date is shifted back a year together with the
                            // estimated one, so the two stay in the same season. It is skipped
                            // when the actual date is null.
                            if (plotCrop.SowingDate != null)
                                plotCrop.SowingDate = PlotRule.UpdateDateWithCheckFebruary29(plotCrop.SowingDate.Value, plotCrop.SowingDate.Value.Year - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the objective yield and its unit from the crop, with the same rule as
        /// SetCropFromCrop but without the annual check. An empty sequence still works, because
        /// LoadCrops returns when no ids are left.
        /// </summary>
        private static void SetObjectiveYieldFromCrop(IEnumerable<Common.Parcels.Plot.Plot> plots, Dictionary<Guid, Crop> crops, Connect connect, BusinessResult br)
        {
            LoadCrops(plots.Where(item => !item.PlotCrop.CropId.IsNullOrEmpty()).Select(item => item.PlotCrop.CropId.Value), 
                            crops, connect, br);
            //for each plot, update PlotCrop if CropId is not null
            foreach (PlotCrop plotCrop in plots.Select(plot => plot.PlotCrop))
            {
                if (!plotCrop.CropId.IsNullOrEmpty())
                {
                    Crop crop = crops[plotCrop.CropId.Value];
                    if (crop.CropDescription.ObjectiveYield >= decimal.Zero)
                        plotCrop.ObjectiveYield = crop.CropDescription.ObjectiveYield;
                    if (!crop.CropDescription.YieldUnitId.IsNullOrEmpty())
                        plotCrop.YieldUnitId = crop.CropDescription.YieldUnitId;
                }
            }
        }

        /// <summary>
        /// Copies only the residue yield and its unit from the crop, using the same
        /// cache-then-lookup steps and keep-if-missing rule as the objective-yield setter.
        /// </summary>
        private static void SetResidueYieldFromCrop(IEnumerable<Common.Parcels.Plot.Plot> plots, Dictionary<Guid, Crop> crops, Connect connect, BusinessResult br)
        {
            LoadCrops(plots.Where(item => !item.PlotCrop.CropId.IsNullOrEmpty()).Select(item => item.PlotCrop.CropId.Value),
                            crops, connect, br);

            //for each plot, update PlotCrop if CropId is not null
            foreach (PlotCrop plotCrop in plots.Select(plot => plot.PlotCrop))
            {
                if (!plotCrop.CropId.IsNullOrEmpty())
                {
                    Crop crop = crops[plotCrop.CropId.Value];
                    if (crop.CropDescription.ResidueYield >= decimal.Zero)
                        plotCrop.ResidueYield = crop.CropDescription.ResidueYield;
                    if (!crop.CropDescription.ResidueYieldUnitId.IsNullOrEmpty())
                        plotCrop.ResidueYieldUnitId = crop.CropDescription.ResidueYieldUnitId;
                }
            }
        }

        /// <summary>
        /// Prepares the PER data of a copied plot. A missing PlotPER is created empty. An existing
        /// one is refreshed from the crop when crops are not kept and the crop is annual, and it
        /// always loses its previous-or-undersown crop and sowing-kind links.
        /// </summary>
        private static void UpdatePlotPER(Common.Parcels.Plot.Plot destinationPlot, ParcelsGenerationParameters parameters)
        {
            LoadListService loadService = new LoadListService();
            // A freshly created PlotPER is not filled from the crop; only an existing PlotPER goes
            // through the refresh below.
            if (destinationPlot.PlotPER == null)
            {
                destinationPlot.PlotPER = new PlotPER();
            }
            else
            {
                // With crops not kept, an annual crop's PER values come from the crop reference
                // data rather than from the source year.
                if (parameters.ParcelsGenerationSettings.IsCropsKept == CropsKept.None && destinationPlot.PlotCrop.IsCropPerennial == False)
                {
                    if (destinationPlot.PlotCrop != null && destinationPlot.PlotCrop.CropId != null)
                    {
                        // The crop is loaded at the simple info level, which is enough to read its
                        // OFAG and norm crop ids.
                        var crop = loadService.LoadCrops(new LookupCropFilter
                        {
                            IdsToLoad = new HashSet<Guid>(destinationPlot.PlotCrop.CropId.Value.Yield()),
                            LoadingLevel = LoadingLevel.Medium,
                            DataKinds = DataKinds.All,
                            CropInfoLevels = LookupCropInfoLevels.Simple //don't need crops associations
                        }, null, out var _).FirstOrDefault();
                        if (crop != null)
                        {
                            // If the crop lookup returns nothing, the copied OFAG, norm, yield and
                            // nutrient values stay unchanged.
                            destinationPlot.PlotPER.OFAGCropId = crop.OFAGCropId;
                            destinationPlot.PlotPER.NormCropId = crop.NormCropId;
                            // StandardYield, N and P come from the norm crop and are refreshed
                            // only when the crop has one; otherwise the copied values remain.
                            if (destinationPlot.PlotPER.NormCropId != null)
                            {
                                var normCrop = loadService.LoadNormCrops(new LookupNormCropFilter
                                                                        {
                                                                            IdsToLoad = new HashSet<Guid>(destinationPlot.PlotPER.NormCropId.Value.Yield()), 
                                                                            LoadingLevel = LoadingLevel.Medium, 
                                                                            DataKinds = DataKinds.All
                                                                        }, out var _)
                                                             .FirstOrDefault();
                                if (normCrop != null)
                                {
                                    destinationPlot.PlotPER.StandardYield = normCrop.StandardYield;
                                    destinationPlot.PlotPER.N = normCrop.N;
                                    destinationPlot.PlotPER.P = normCrop.P;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plot crop with no crop id has its crop-derived PER values cleared, so
                        // none of the source crop's values are kept.
                        if (destinationPlot.PlotCrop != null && destinationPlot.PlotCrop.CropId == null)
                        {
                            destinationPlot.PlotPER.OFAGCropId = null;
                            destinationPlot.PlotPER.NormCropId = null;
                            destinationPlot.PlotPER.StandardYield = null;
                            destinationPlot.PlotPER.N = null;
                            destinationPlot.PlotPER.P = null;
                        }
                    }
                    // The custom yield is cleared in every refresh case so the copy starts from
                    // the standard yield.
                    destinationPlot.PlotPER.CustomYield = null;
                }
                // These three links are cleared whatever the crops-kept setting is.
                destinationPlot.PlotPER.PreviousOrUndersownCropId = null;
                destinationPlot.PlotPER.OFAGCropSowingKindId = null;
                destinationPlot.PlotPER.PreviousOrUndersownCropSowingKindId = null;
            }
        }

        /// <summary>
        /// Shifts an assistant or intercrop plot's kind according to YearDelta; main plots and any
        /// other kind are never changed here.
        /// </summary>
        private static void UpdatePlotKind(Common.Parcels.Plot.Plot destinationPlot, ParcelsGenerationParameters parameters)
        {
            PVPlotKinds pvPlotKind;
            // The original kind is captured once, so the second test in each branch checks the
            // source kind and a plot cannot be shifted twice.
            pvPlotKind = destinationPlot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture).EnumValueOf<PVPlotKinds>();
            // Going back one year, an assistant becomes main and an intercrop becomes assistant.
            // Example: an intercrop copied with YearDelta -1 ends up as PlotAssistant, not
            // PlotMain.
            if (parameters.YearDelta == -1)
            {
                if (pvPlotKind == PVPlotKinds.PlotAssistant)
                {
                    // The kind is stored as an int, parsed from the enum member's string value.
                    destinationPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(PVPlotKinds.PlotMain.StringValueOf(), System.Globalization.CultureInfo.CurrentCulture);
                }
                if (pvPlotKind == PVPlotKinds.PlotIntercrop)
                {
                    destinationPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(PVPlotKinds.PlotAssistant.StringValueOf(), System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            else if (parameters.YearDelta == 1)
            {
                // Going forward one year, an intercrop becomes main and an assistant becomes
                // intercrop.
                if (pvPlotKind == PVPlotKinds.PlotIntercrop)
                {
                    destinationPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(PVPlotKinds.PlotMain.StringValueOf(), System.Globalization.CultureInfo.CurrentCulture);
                }
                if (pvPlotKind == PVPlotKinds.PlotAssistant)
                {
                    destinationPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(PVPlotKinds.PlotIntercrop.StringValueOf(), System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            else
            {
                // For any other delta, such as 0 or 2, both assistant and intercrop collapse to
                // main.
                if (pvPlotKind == PVPlotKinds.PlotAssistant || pvPlotKind == PVPlotKinds.PlotIntercrop)
                {
                    destinationPlot.PlotCrop.PVPlotKindId = Convert.ToInt32(PVPlotKinds.PlotMain.StringValueOf(), System.Globalization.CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Keeps only the cadastral links whose cadastral plot is in the available list, and clears
        /// the DGCCropBeginDate and IdentificadorCultivo values on each link that remains.
        /// </summary>
        private static void UpdatePlotCadastralPlots(Common.Parcels.Plot.Plot destinationPlot, List<Guid> availableCadastralPlotIds)
        {
            // List.Contains is a linear scan, so the cost grows with the number of links times the
            // number of available ids. A link is dropped when its cadastral plot id is not in the
            // list.
            destinationPlot.PlotCadastralPlots = new PlotCadastralPlotCollection(destinationPlot.PlotCadastralPlots.Where(item => availableCadastralPlotIds.Contains(item.CadastralPlot.Id)));

            // The links come from the deep copy, so clearing their fields here does not change the
            // source plot's links.
            foreach (var plotCadastralPlot in destinationPlot.PlotCadastralPlots)
            {
                plotCadastralPlot.DGCCropBeginDate = null;
                plotCadastralPlot.IdentificadorCultivo = null;
            }
        }

        #endregion
    }
}
