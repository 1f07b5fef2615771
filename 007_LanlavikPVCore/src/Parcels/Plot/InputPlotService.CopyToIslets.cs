/*
 * Copies plots into a destination farm and harvest year, either as adjusted plots or as new islets
 * built from each plot. CopyPlotToPlot rewrites a cloned plot in place: it moves it to the
 * destination, remaps its islet and main plot through id dictionaries, resets locks and external
 * links, and empties sections the user has no right to. In trace mode it also strips crop data.
 * GetPVPlotKindIdForCopiedPlot picks the kind a copied plot keeps. CopyToIslets creates one islet
 * per plot, assigns codes and AN codes, validates them, re-keys the plots' map objects and saves
 * everything in one call. GetCountTextPlots counts loaded plots that have no map object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        /// <summary>
        /// Mutates newPlot in place and only reads plot, the source. isletsDictionnary maps source
        /// islet ids to new islet ids, and mainPlotsDictionnary maps source main plot ids to new
        /// ones. images is used only to pick the copy's image at the end.
        /// </summary>
        private static void CopyPlotToPlot(Lanlavik.PV.Common.Parcels.Plot.Plot newPlot, Lanlavik.PV.Common.Parcels.Plot.Plot plot,
            CopyToSettings copyToSettings, LookupHarvestYear harvestYearDestination,
            Dictionary<Guid, Guid> isletsDictionnary, Dictionary<Guid?, Guid?> mainPlotsDictionnary, ImageCollection images,
            FunctionManager functionManager)
        {
            // The kind is captured before trace mode overwrites it, so the image chosen at the end
            // still follows the plot's kind before the copy.
            var pvKindPlotOriginInCopyPlot = ((PVPlotKinds)newPlot.PlotCrop.PVPlotKindId);

            if (copyToSettings.GenerateTrace)
            {
                // Setting WithoutCrop here also means the Cultivated/Wild test further down never
                // matches in trace mode.
                newPlot.PlotCrop.PVPlotKindId = (int)PVPlotKinds.WithoutCrop;
            }

            newPlot.PlotDescription.HarvestYearId = harvestYearDestination.Id;
            newPlot.PlotDescription.FarmId = copyToSettings.DestinationFarmId;

            Guid? newIsletId = null;
            Guid islet;

            // A source islet that is missing from the dictionary leaves newIsletId null, so the
            // copy is detached from any islet.
            if (plot.PlotDescription.IsletId != null && isletsDictionnary.TryGetValue(plot.PlotDescription.IsletId.Value, out islet))
            {
                newIsletId = islet;
            }

            newPlot.PlotDescription.ExternalId = string.Empty;
            newPlot.PlotDescription.TraceabilityCode = string.Empty;
            newPlot.PlotDescription.IsletId = newIsletId;
            newPlot.PlotDescription.OADFertilizingId = null;
            // By default the copy is its own main plot. Only a non-trace copy whose source main
            // plot maps to a non-null id gets relinked. In trace mode the copy always points to
            // itself.
            newPlot.PlotCrop.MainPlotId = newPlot.Id;

            if (!copyToSettings.GenerateTrace)
            {
                Guid? newMainPlotId = null;
                // TryGetValue leaves null on a miss, and a key mapped to null behaves the same, so
                // the self-reference above is kept in both cases.
                mainPlotsDictionnary.TryGetValue(plot.PlotCrop.MainPlotId, out newMainPlotId);

                if (newMainPlotId != null)
                {
                    newPlot.PlotCrop.MainPlotId = newMainPlotId.Value;
                }
            }

            // The sowing lock is released only for non-perennial crops, while the harvest lock is
            // released for every copy.
            if (plot.PlotCrop.IsCropPerennial == (short)YesNoAll.No)
            {
                newPlot.PlotCrop.IsSowingDateLocked = (short)YesNoAll.No;
            }
            newPlot.PlotCrop.IsHarvestingDateLocked = (short)YesNoAll.No;

            // Destruction dates are cleared only when a Fallow or Cleared source becomes a
            // Cultivated or Wild copy. For a perennial crop the estimated destruction date is
            // kept.
            if (newPlot.PlotCrop.PVPlotKindId == ((int)PVPlotKinds.Cultivated) || newPlot.PlotCrop.PVPlotKindId == ((int)PVPlotKinds.Wild))
            {
                if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Fallow || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Cleared)
                {
                    if (plot.PlotCrop.IsCropPerennial == (short)YesNoAll.No)
                    {
                        newPlot.PlotCrop.EstimatedDestructionDate = null;
                    }
                    newPlot.PlotCrop.DestructionDate = null;
                }
            }

            newPlot.PlotCrop.IsRealizedYieldLocked = (short)YesNoAll.No;

            // Cleared here so the check at the end re-picks an image whenever images is non-empty.
            newPlot.PlotDescription.ImageId = Guid.Empty;

            // Without the Pac right, any copied PAC data is replaced with an empty PlotPAC.
            if (functionManager.GetFunction(FunctionCode.Pac).RightType == RightType.None)
            {
                newPlot.PlotPAC = new PlotPAC();
            }

            // The PER section follows the same rule as PAC, but depends on the ventilation request
            // right.
            if (functionManager.GetFunction(FunctionCode.AurergesVentilationRequest).RightType == RightType.None)
            {
                newPlot.PlotPER = new PlotPER();
            }

            // The source is tested with ?., but the write goes to newPlot.PlotMileos, so the copy
            // is expected to carry that section whenever the source has a Mileos id.
            if (plot.PlotMileos?.MileosPlotId != null)
            {
                newPlot.PlotMileos.MileosPlotId = null;
            }

            // SPE spreading surfaces become user-defined and take the plot's full surface. ZNT
            // surfaces only take the surface value.
            foreach (var plotSondeSpreadingSurface in newPlot.PlotSurfaces.PlotSPESpreadingSurfaces)
            {
                plotSondeSpreadingSurface.IsSurfaceCalculated = SpeCalculationOrigin.UserDefined;
                plotSondeSpreadingSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;
            }

            foreach (var plotZntSpreadingSurface in newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces)
            {
                plotZntSpreadingSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;
            }

            // This object collects only the result of the company check below, and nothing reads
            // it afterwards.
            var businessResult = new BusinessResult();

            // Reset des valeurs pour l'extraction des traces
            if (copyToSettings.GenerateTrace)
            {
                // Trace mode keeps the plot's geometry and description but drops its crop,
                // specifications, phyto kinds and Mileos section.
                ClearCropData(newPlot, plot);
                newPlot.PlotSpecifications = new List<PlotSpecification>();
                newPlot.PlotDescription.OADPhytoKindIds = null;
                newPlot.PlotMileos = null;
            }
            // Gestion des spécifications lors de la copie de parcelles vers une autre entreprise
            // Contrôle uniquement si le droit essentiel est défini
            else if (functionManager.GetFunction(FunctionCode.Specification).RightType != RightType.None)
            {
                // Contrôle si l'entreprise de destination est la même
                var isCompanySame = PlotDalService.IsPlotSameDestinationCompany(
                    plot.Id,
                    copyToSettings.DestinationFarmId,
                    businessResult);

                // Specifications are filtered only when the plot is copied to a different company.
                if (isCompanySame == false)
                {
                    // Récupère les spécifications sans entreprise
                    var specificationsWithCompany = SpecificationDalService.GetSpecificationWithoutCompanyId(
                        newPlot.PlotSpecifications.Select(item => item.SpecificationId).ToList(),
                        null);

                    // A failed or empty lookup leaves every specification in place. For example,
                    // specs A, B and C with a lookup returning {B} keep only B, but an empty
                    // lookup keeps A, B and C.
                    if (specificationsWithCompany.IsSuccess == true && specificationsWithCompany.Value.IsEmpty() == false)
                    {
                        // Conserve uniquement les spécifications sans entreprise
                        var plotSpecifications = new List<PlotSpecification>();

                        foreach (var plotSpecification in newPlot.PlotSpecifications)
                        {
                            // The kept specifications stay in their original order.
                            if (specificationsWithCompany.Value.Contains(plotSpecification.SpecificationId) == true)
                            {
                                plotSpecifications.Add(plotSpecification);
                            }
                        }

                        newPlot.PlotSpecifications = plotSpecifications;
                    }
                }
            }

            if (newPlot.PlotDescription.ImageId == Guid.Empty && images.Any() == true)
            {
                newPlot.PlotDescription.ImageId = PlotRule.GetImageId(images, pvKindPlotOriginInCopyPlot);
            }
        }

        /// <summary>
        /// Resets the crop identity, dates, yields, residues, locks and attachment kind on newPlot.
        /// plot is read only for its perennial flag, which limits the sowing lock reset as in
        /// CopyPlotToPlot.
        /// </summary>
        private static void ClearCropData(Lanlavik.PV.Common.Parcels.Plot.Plot newPlot, Lanlavik.PV.Common.Parcels.Plot.Plot plot)
        {
            newPlot.PlotCrop.AttachmentKind = AttachmentKind.None;
            if (plot.PlotCrop.IsCropPerennial == (short)YesNoAll.No)
            {
                newPlot.PlotCrop.IsSowingDateLocked = (short)YesNoAll.No;
            }
            newPlot.PlotCrop.IsHarvestingDateLocked = (short)YesNoAll.No;
            newPlot.PlotCrop.IsRealizedYieldLocked = (short)YesNoAll.No;
            newPlot.PlotCrop.CropId = null;
            newPlot.PlotCrop.FertiCropId = null;
            newPlot.PlotCrop.CropName = "";
            newPlot.PlotDescription.ImageId = Guid.Empty;
            newPlot.PlotCrop.EstimatedSowingDate = null;
            newPlot.PlotCrop.EstimatedHarvestingDate = null;
            newPlot.PlotCrop.EstimatedDestructionDate = null;
            newPlot.PlotCrop.SowingDate = null;
            newPlot.PlotCrop.HarvestingDate = null;
            newPlot.PlotCrop.DestructionDate = null;
            newPlot.PlotCrop.VarietyId = null;
            newPlot.PlotCrop.CropDestinationId = null;
            newPlot.PlotCrop.IsGrazedByDairyCows = false;
            newPlot.PlotCrop.ObjectiveYield = null;
            newPlot.PlotCrop.YieldUnitId = null;
            newPlot.PlotCrop.RegrowthId = null;
            newPlot.PlotCrop.ResiduesId = null;
            newPlot.PlotCrop.RealizedYield = null;
            newPlot.PlotCrop.RealizedYieldUnitId = null;
            newPlot.PlotCrop.ResidueYield = null;
            newPlot.PlotCrop.ResidueYieldUnitId = null;
            newPlot.PlotCrop.IsExportedGrapeStalks = false;
        }

        /// <summary>
        /// Returns the kind to give a copied plot. A linked culture, linked fallow or linked
        /// definitive fallow keeps its kind only outside trace mode and only when its main plot is
        /// in plots. Otherwise MainPlotId is set to Guid.Empty as a side effect and the result
        /// falls back to Cultivated, or WithoutCrop when tracing. For example, a LinkedFallow whose
        /// MainPlotId is not in plots returns Cultivated with an empty MainPlotId. Kinds that are
        /// not linked are not modified.
        /// </summary>
        private static int GetPVPlotKindIdForCopiedPlot(Lanlavik.PV.Common.Parcels.Plot.Plot copiedPlot,
            CopyToSettings copyToSettings, PlotCollection plots)
        {
            var pvKindPlotOriginInCopyPlot = ((PVPlotKinds)copiedPlot.PlotCrop.PVPlotKindId);

            if (copyToSettings.GenerateTrace == false && copiedPlot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.WithoutCrop
                && (pvKindPlotOriginInCopyPlot == PVPlotKinds.LinkedCulture || pvKindPlotOriginInCopyPlot == PVPlotKinds.LinkedFallow
                || pvKindPlotOriginInCopyPlot == PVPlotKinds.LinkedDefinitiveFallow))
            {
                // On vérifie l'existence de la culture principale associée, pour les cultures liées/jachères liées/jachères définitives liées
                var mainPlotAssociated = plots.Find(f => f.Id == copiedPlot.PlotCrop.MainPlotId);

                if (mainPlotAssociated != null)
                {
                    return (int)pvKindPlotOriginInCopyPlot;
                }

                copiedPlot.PlotCrop.MainPlotId = Guid.Empty;
            }

            return copyToSettings.GenerateTrace ? (int)PVPlotKinds.WithoutCrop : (int)PVPlotKinds.Cultivated;
        }

        /// <summary>
        /// Returns early with a failed businessResult at any failing step. In that case copyResult
        /// holds only what was set so far, and nothing is saved unless every check passes.
        /// </summary>
        private static CopyToResult CopyToIslets(PlotCollection plots, CopyToSettings copyToSettings, FunctionManager functionManager, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var copyResult = new CopyToResult();

            var isForceANCodeRequired = false;
            // When this right is granted, AN codes are kept or generated and then required by the
            // field check.
            var isObligationANIdIncludeInCode = functionManager.GetFunction(FunctionCode.ANObligationForIsletAndBlockAndPlot).RightType != RightType.None;

            // Source islets of the source farms and year are reduced to those the copied plots
            // reference.
            var isletsSource = GetExistingIslets(copyToSettings.SourceFarmIds, copyToSettings.SourceHarvestYearId, PVIsletKinds.Islet,
                businessResult);

            var isletSourceIds = new List<Guid>();

            foreach (var plot in plots)
            {
                if (plot.PlotDescription.IsletId != null)
                {
                    if (!isletSourceIds.Contains(plot.PlotDescription.IsletId.Value))
                    {
                        isletSourceIds.Add(plot.PlotDescription.IsletId.Value);
                    }
                }
            }

            if (isletsSource != null)
            {
                // The filter runs before the success check, so it is guarded against a null list.
                isletsSource.RemoveAll(islet => !isletSourceIds.Contains(islet.Id));
            }

            if (!businessResult.IsSuccess)
            {
                return copyResult;
            }

            // Destination islets are read with the same kind as the islets to be created,
            // WithoutCrop in trace mode, so code clashes are checked only within that kind.
            var isletsExistents = GetExistingIslets(new List<Guid> { copyToSettings.DestinationFarmId }, copyToSettings.DestinationHarvestYearId,
                copyToSettings.GenerateTrace ? PVIsletKinds.WithoutCrop : PVIsletKinds.Islet,
                businessResult);

            if (!businessResult.IsSuccess)
            {
                return copyResult;
            }

            var isletsToGenerated = new List<Lanlavik.PV.Common.Parcels.Islet.Islet>();
            var sourceMapObjectsId = new List<Guid>();
            var isletMapObjectIdDictionary = new Dictionary<Guid, Guid>();

            copyResult.NameGenerated = false;

            // nextCode starts from the destination's last code and is incremented each time a code
            // has to be generated.
            var nextCode = IsletDalService.GetLastCode(copyToSettings.DestinationFarmId, copyToSettings.DestinationHarvestYearId,
                copyToSettings.GenerateTrace ? PVIsletKinds.WithoutCrop : PVIsletKinds.Islet, null, businessResult);

            if (!businessResult.IsSuccess)
            {
                return copyResult;
            }

            var imageLibraryService = new ImageLibraryService();
            // businessResult is replaced by the object this call returns. Every earlier step has
            // succeeded by this point, so no failure is discarded.
            var images = imageLibraryService.LoadImagesByConcept(Lanlavik.PV.Common.Concept.Islet, out businessResult);

            if (!businessResult.IsSuccess)
            {
                return copyResult;
            }

            // Il faut maintenant récupérer l'image par défaut de l'îlot
            var imageId = images?.FirstOrDefault()?.Id ?? Guid.Empty;

            if (isObligationANIdIncludeInCode)
            {
                isForceANCodeRequired = true;
            }

            // Every plot yields one islet, including plots that share the same source islet.
            foreach (var plot in plots)
            {
                var newIslet = new Lanlavik.PV.Common.Parcels.Islet.Islet();

                // The islet gets the destination farm, year and kind, the plot's city and the
                // first image of the islet concept.
                new IsletRule().InitializeDefaultValues(newIslet, copyToSettings.DestinationFarmId, copyToSettings.DestinationHarvestYearId, plot.PlotDescription.CityId, imageId,
                    copyToSettings.GenerateTrace ? PVIsletKinds.WithoutCrop : PVIsletKinds.Islet);

                newIslet.Name = plot.PlotDescription.Name;
                newIslet.PlanSurface = plot.PlotSurfaces.PlanSurface;
                newIslet.Comment = plot.PlotDescription.Comment;

                Lanlavik.PV.Common.Parcels.Islet.Islet islet = null;

                if (isletsSource != null)
                {
                    // This is null when the plot has no islet or when its islet is not among the
                    // filtered source islets.
                    islet = isletsSource.Find(isletSource => plot.PlotDescription.IsletId.HasValue && isletSource.Id == plot.PlotDescription.IsletId.Value);
                }

                /* traitement des ancode*/
                if (!(plot.PlotDescription.IsletId.IsNullOrEmpty()) && isletsExistents != null && islet != null &&
                    isletsExistents.Find(isletDest => isletDest.Code == islet.Code
                                                      && isletDest.PVIsletKind == newIslet.PVIsletKind) == null && isletsToGenerated.Find(copiedIslet => copiedIslet.Code == islet.Code) == null)
                {
                    // The source code is kept only if no destination islet of the same kind uses
                    // it and no islet earlier in this batch took it. For example, with a last code
                    // of 12, a free source code 5 is kept, and a second plot on the same islet
                    // then gets 13.
                    newIslet.Code = isletsSource.Find(isletSource => isletSource.Id == plot.PlotDescription.IsletId.Value).Code;

                    // Raising nextCode keeps later generated codes above any kept code. For
                    // example, a kept code 20 after a last code of 12 makes the next generated
                    // code 21.
                    if (newIslet.Code.Value > nextCode)
                    {
                        nextCode = newIslet.Code.Value;
                    }
                }
                else
                {
                    // This flag is set as soon as any islet gets a generated code instead of its
                    // source code.
                    copyResult.NameGenerated = true;

                    nextCode++;
                    newIslet.Code = nextCode;
                }

                // Without the AN right every AN code is null. With it, the source AN code is
                // reused under the same uniqueness rule as Code, otherwise it is left null to be
                // generated below.
                if (isForceANCodeRequired == false)
                {
                    newIslet.ANCode = null;
                }
                else if (!(plot.PlotDescription.IsletId.IsNullOrEmpty()) && isletsExistents != null && islet != null &&
                           isletsExistents.Find(isletDest => isletDest.ANCode == islet.ANCode && isletDest.PVIsletKind == newIslet.PVIsletKind) == null && isletsToGenerated.Find(copiedIslet => copiedIslet.ANCode == islet.ANCode) == null)
                {
                    newIslet.ANCode = isletsSource.Find(isletSource => isletSource.Id == plot.PlotDescription.IsletId.Value)
                        .ANCode;
                }
                else
                {
                    newIslet.ANCode = null;
                }

                // The new islet gets a fresh map object id, and the source-to-new pair is stored.
                // Plots must have distinct MapObjectIds, since Dictionary.Add throws on a repeated
                // key.
                if (!plot.MapObjectId.IsNullOrEmpty())
                {
                    newIslet.MapObjectId = Guid.NewGuid();
                    sourceMapObjectsId.Add(plot.MapObjectId);
                    isletMapObjectIdDictionary.Add(plot.MapObjectId, newIslet.MapObjectId);
                }

                isletsToGenerated.Add(newIslet);
            }

            // Génération des codes AN pour les îlots qui n'ont pas un code AN récupéré
            if (isForceANCodeRequired)
            {
                // Islets for which IsletRule.NeedANCode is true get generated codes. The set
                // passed in holds the AN codes the other islets of this batch already carry, so
                // generated codes can avoid them.
                var needAssignANCodeIslets = isletsToGenerated.Where(item => IsletRule.NeedANCode(item)).ToList();
                var existingsANcodesInDB = new HashSet<string>(isletsToGenerated.Where(item => IsletRule.NeedANCode(item) == false)
                    .Select(item => item.ANCode));

                // Génération et assignation des codes AN
                IsletRuleService.AssignANCode(needAssignANCodeIslets, existingsANcodesInDB, null, businessResult);
            }

            // Check des champs obligatoires
            foreach (var newIslet in isletsToGenerated)
            {
                // The first islet that fails the required-field check aborts the whole copy before
                // anything is saved.
                new IsletRule().CheckRequiredFields(newIslet, isForceANCodeRequired, businessResult);

                if (!businessResult.IsSuccess)
                {
                    return copyResult;
                }
            }

            var mapObjects = new List<PVMapObject>();

            if (sourceMapObjectsId.Any())
            {
                // Source shapes are loaded from the source sheet and re-keyed to the new ids, so
                // each saved shape matches its islet's MapObjectId.
                mapObjects = MapObjectDalService.LoadMapObjects(sourceMapObjectsId, copyToSettings.SourceSheetId);

                mapObjects.ForEach(mapObject => { mapObject.Id = isletMapObjectIdDictionary[mapObject.Id]; });
            }

            // The islets and their map objects are written to the destination sheet in a single
            // call.
            businessResult.Merge(new IsletDalService()
                .AddIslets(isletsToGenerated, mapObjects, copyToSettings.DestinationSheetId, null));

            if (!businessResult.IsSuccess)
            {
                return copyResult;
            }

            // Both lists follow the order of the plots.
            copyResult.CopiedMapObjectIds = isletsToGenerated.Select(item => item.MapObjectId).ToList();
            copyResult.CopiedIds = isletsToGenerated.Select(item => item.Id).ToList();

            return copyResult;
        }
		#region GetCountTextPlots

		/// <summary>
		/// Loads the plots matching the filter with the threshold disabled, a change that stays on
		/// the caller's filter, and counts those without a map object. A null or empty load yields
		/// 0. plotAndIsletDomainCount is passed through from LoadPlots, and load errors are merged
		/// into the result.
		/// </summary>
		public BusinessResult<int> GetCountTextPlots(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount)
		{
			var result = new BusinessResult<int>();

			plotFilter.RespectThreshold = false;

			var businessResult = LoadPlots(plotFilter, infoLevels, out plotAndIsletDomainCount);

			var plots = businessResult.Value;

			result.Merge(businessResult);

			if (plots == null || plots.Count == 0)
			{
				result.Value = 0;
			}
			else
			{
				result.Value = plots.Count(plot => plot.MapObjectId.IsNullOrEmpty());
			}

			return result;
		}

		#endregion
	}
}
