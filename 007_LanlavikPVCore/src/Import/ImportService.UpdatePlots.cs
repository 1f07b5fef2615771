using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Fertilizing;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Service de fonctions permettant de réalisée l'envoi ou l'inclusion de données (envoi vers le webservice ou inclusion
    /// de fichier sur le serveur)
    /// </summary>
    public partial class ImportService : Lanlavik.ServiceModel.ServiceBase, IImportService
    {

        #region Méthodes

        /// <summary>
        /// Met à jour les parcelles (position, dimension, surface)
        /// </summary>
        /// <param name="updatedPlots">la liste des parcelles mises à jour</param>
        /// <param name="updatedMapObjects">la liste des objets cartographiques mis à jour</param>
        /// <param name="reallyUpdated">Le nombre de parcelles mis à jour</param>
        /// <param name="plotSheetId">l'identifiant de la feuille "Parcelles"</param>
        /// <param name="isletSheetId">l'identifiant de la feuille "Ilots"</param>
        /// <param name="isletToCreate"> La liste des îlots à créer</param>
        /// <param name="isletCreatedIds">La liste des îlots deja créés</param>
        /// <param name="functions">La liste des droits de l'utilisateur</param>
        /// <returns>Vrai si l' opération s'est bien passée, faux sinon</returns>
        private Lanlavik.Data.BusinessResult UpdatePlots(List<Plot> updatedPlots, List<PVMapObject> updatedMapObjects, ref int reallyUpdated, ref Guid plotSheetId, Guid isletSheetId, List<Islet> isletToCreate, List<Guid> isletCreatedIds, List<FunctionPV> functions)
        {
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            if (updatedPlots.IsNullOrEmpty()) { return result; }

            Lanlavik.PV.Core.Parcels.Islet.IsletDalService isletDalService = new Lanlavik.PV.Core.Parcels.Islet.IsletDalService();
            Lanlavik.Data.BusinessResult dsBr = new Lanlavik.Data.BusinessResult();
            Lanlavik.PV.Core.Parcels.Plot.PlotDalService plotDalService = new Lanlavik.PV.Core.Parcels.Plot.PlotDalService();

            PVMapObject mapObject = null;

            // Les ids des parcelles aux couverts associées dont on doit modifier le type d'attachement
            HashSet<Guid> linkedPlotIdsToDelete = new HashSet<Guid>();
            List<Plot> plotsChangedCrop = new List<Plot>();

            // Présence du droit de création
            bool canAddFromReferential = (FunctionManagerHelper.IsRightTypeCreation(functions, "31") || FunctionManagerHelper.IsRightTypeAddFromReferential(functions, "31"));

            // The plot sheet id is a ref parameter, so it is loaded only when the caller passes
            // Guid.Empty, and the loaded value goes back to the caller for later calls.
            if (plotSheetId == Guid.Empty)
            {
                plotSheetId = SheetDalService.LoadSheetId(Concept.Plot, dsBr);
                result.Merge(dsBr);
            }

            //On charge les objectifs de rendements par culture
            LookupCropFilter lookupCropFilter = new LookupCropFilter { LoadingLevel = LoadingLevel.Limited, CropInfoLevels = LookupCropInfoLevels.IdLabelImportKey| LookupCropInfoLevels.ReferentialInformations, DataKinds = DataKinds.Enriched, DisplayAllOnList = true };
            // The crop list is loaded once for the whole import and passed by ref to the
            // default-value helpers. They reload it only if it is null.
            Lanlavik.PV.Common.List.Crop.LookupCropCollection lookupCrops = new Lanlavik.PV.Core.List.LoadListService().LoadCrops(lookupCropFilter, null, out dsBr);
            result.Merge(dsBr);

            Dictionary<Guid, Plot> initialPlots = new Dictionary<Guid, Plot>();

            PlotFertiEngineHelperService fertiService = new PlotFertiEngineHelperService();
            for (int i = 0; i < updatedPlots.Count; i++)
            {
                // The stored version of the plot is loaded before any default or rule touches it.
                // It is the "before" state for the fertilisation figures and for the
                // attachment-kind and crop comparisons at the end of the loop.
                Plot initialPlot = LoadPlots(new List<Guid> { updatedPlots[i].Id })[0];

                Plot plotToUpdate = updatedPlots[i];

                dsBr = new Lanlavik.Data.BusinessResult();
                Lanlavik.Data.BusinessResult fertiBr = new Lanlavik.Data.BusinessResult();

                // Les objets métiers a mettre a jour
                mapObject = null;

                //Chargement de l'objectif de rendement et de l'espèce botanique en fonction de la culture
                dsBr.Merge(this.ManageDefaultObjectiveYieldAndYieldUnit(plotToUpdate, ref lookupCrops));


                // Residue defaults are filled only when the yield defaults added no violation.
                if (!dsBr.HasViolations())
                {
                    //Chargement de la quantité de MO brute en fonction de la culture
                    //Le chargement de l'unité de la quantité MO brute doit etre géré coté IHM car la couche ne connait l'unité kt/ha
                    dsBr.Merge(ManageDefaultResidueYieldAndResidueYieldUnit(plotToUpdate, ref lookupCrops));
                }


                // Récupère et met à jour le cas échéant le PVMapObject associé
                mapObject = UpdatedPlotMapObjectsTreatment(updatedMapObjects, mapObject, plotToUpdate);

                // This runs before the rule checks, so a linked plot is checked with the surfaces
                // and sowing date it takes from its main plot.
                this.UpdateUpdatedPlot(updatedPlots, functions, mapObject, canAddFromReferential, plotToUpdate);

                // Contrôle les données de la parcelle
                PlotCollection plots = new PlotCollection();
                plots.Add(updatedPlots[i]);
                PlotRuleService.CheckPlots(plots, false, false, null, fertiBr);

                // On controle que l'espèce botanique de la culture soit en cohérence avec l'espèce de destination associé
                var destinationPlots = new List<Plot>();
                destinationPlots.Add(updatedPlots[i]);
                PlotRuleService.CheckCropBotanicalSpeciesAndCropDestinationAssociation(destinationPlots, fertiBr);

                // On controle la nature de l'unité de rendement de la culture
                var checkCropYieldKindplots = new PlotCollection();
                checkCropYieldKindplots.Add(updatedPlots[i]);
                PlotRuleService.CheckCropYieldUnitKind(checkCropYieldKindplots, fertiBr);
                CheckSoilKind(updatedPlots[i], fertiBr);

                // A plot that fails any check is logged and dropped here, before anything for it
                // is written: no islet, no linked plots, no fertilisation figures, no save.
                if (fertiBr.HasViolations())
                {
                    // On garde les infos sur la parcelle qui a fait foirée l'upload pour laisser la possibilité 
                    // de corriger la parcelle et de la réimporter
                    // On écrit les violations dans un fichier temporaire
                    ViolationTreatmentForLoggingReport(fertiBr.AllViolations(), plotToUpdate);
                    // On enleve la parcelle des paracelles a mettre à jour afin de ne pas l'integrer en base avec d'éventuelles erreurs
                    updatedPlots.Remove(plotToUpdate);
                    // Remove shifts the following plots down by one. Stepping the index back makes
                    // the next iteration read the plot that now sits at i instead of skipping it.
                    // For example, removing the plot at 2 of 5 moves the old index 3 to 2.
                    i--;
                    result.Merge(fertiBr);

                }
                else
                {
                    result.Merge(fertiBr);

                    // control that the variety is linked to the crop 

                    if (plotToUpdate.PlotCrop.VarietyId == Guid.Empty) { plotToUpdate.PlotCrop.VarietyId = null; }
                    // If the variety is not linked to the crop, the variety is cleared rather than
                    // the plot being rejected. The check's messages still go into dsBr.
                    CheckCropAndVarietyLink(dsBr, plotToUpdate);

                    // Traitement Ilots
                    IsletsTreatment(isletSheetId, isletToCreate, isletCreatedIds, isletDalService, dsBr, result, plotToUpdate);

                    List<Plot> plotsToUpdate = new List<Plot>();

                    // Only a main-crop plot carries its changes over to its attached plots. Any
                    // other kind is saved on its own.
                    if (plotToUpdate.PlotCrop.PVPlotKindId == (int)PVPlotKinds.MAIN_CROP)
                    {
                        // Récupère les parcelles attachée
                        plotsToUpdate = UpdateLinkedPlot(plotToUpdate, plotDalService, updatedMapObjects, plotSheetId);

                        // Only linked-crop plots get their stored values loaded, so the
                        // fertilisation figures can compare them against their new values.
                        var mainPlots = plotsToUpdate.Where(p => p.PlotCrop.PVPlotKindId == (int)PVPlotKinds.LINKED_CROP);

                        if (mainPlots.Any())
                        {
                            var mainPlotsInitialValues = LoadPlots(mainPlots.Select(p => p.Id).ToList());
                            foreach (var initialMainPlot in mainPlotsInitialValues)
                            {
                                // Dictionary.Add throws on a duplicate id. The dictionary is
                                // cleared after each plot, so it only needs to be unique within
                                // one plot's linked set.
                                initialPlots.Add(initialMainPlot.Id, initialMainPlot);
                            }
                        }
                    }

                    // on met en première position la parcelle a modifier, les parcelles liées sont ranger après
                    plotsToUpdate.Insert(0, plotToUpdate);

                    // Correction sur la mise à jour sans les critères
                    var plotFilter = new PlotFilter();
                    plotFilter.LoadingLevel = LoadingLevel.Normal;
                    plotFilter.Ids = new HashSet<Guid>(plotsToUpdate.Select(item => item.Id));

                    if (updatedMapObjects == null)
                    {
                        updatedMapObjects = new List<PVMapObject>();
                    }

                    // This is the same plot as plotToUpdate, because the list has not changed
                    // since the checks. Its stored state is paired with the new one by id.
                    initialPlots.Add(updatedPlots[i].Id, initialPlot);
                    // The fertilisation figures are computed from the before/after pairs and the
                    // whole updated list before the save below. The pairs are then cleared so the
                    // next plot starts empty.
                    result.Merge(fertiService.FertiComputationPlots(initialPlots, updatedPlots, null));
                    initialPlots.Clear();

                    dsBr.Merge(plotDalService.UpdatePlots(plotFilter, new PlotCollection(plotsToUpdate), updatedMapObjects, plotSheetId,
                        PlotInfoLevels.MapInformations
                        | PlotInfoLevels.PlotDescription
                        | PlotInfoLevels.PlotSurface
                        | PlotInfoLevels.IdPlotKind
                        | PlotInfoLevels.PlotCrop
                        | PlotInfoLevels.NitrogenFertiVar, null, null));

                    // The count goes up once per edited plot, whatever the number of attached
                    // plots saved with it.
                    if (dsBr.IsSuccess) { reallyUpdated = reallyUpdated + 1; }
                    result.Merge(dsBr);

                    if (dsBr.HasViolations())
                    {
                        // On garde les infos sur la parcelle qui a fait foirée l'upload pour laisser la possibilité 
                        // de corriger la parcelle et de la réimporter
                        // On écrit les violations dans un fichier temporaire
                        ViolationTreatmentForLoggingReport(dsBr.AllViolations(), plotToUpdate);
                        // On enleve la parcelle des paracelles a mettre à jour afin de ne pas l'integrer en base avec d'éventuelles erreurs
                        updatedPlots.Remove(plotToUpdate);
                        // Same index step-back as above, because a plot whose save failed is taken
                        // out of the list.
                        i--;
                    }
                    else if (initialPlot.PlotCrop.AttachmentKind != plotToUpdate.PlotCrop.AttachmentKind)
                    {
                        // Links are collected here and deleted in one call after the loop, only
                        // for plots whose save succeeded.
                        linkedPlotIdsToDelete.Add(plotToUpdate.Id);
                    }
                    else if (initialPlot.PlotCrop.CropId != plotToUpdate.PlotCrop.CropId)
                    {
                        // Only plots that were saved without violations and kept their attachment
                        // kind reach the Mileos step.
                        plotsChangedCrop.Add(plotToUpdate);
                    }
                }
            }

            // On supprime les liens entre les parcelles principales et les parcelles aux couverts
            if (linkedPlotIdsToDelete.Count > 0)
            {
                // This runs after every plot has been saved, so the links are deleted only for
                // plots that are already stored.
                result.Merge(PlotDalService.DeleteLinkedPlot(linkedPlotIdsToDelete));
            }

            // Traite les mileos dans le cas où on change le couvert
            result.Merge(PlotMileosTreatment(plotsChangedCrop, lookupCrops));

            return result;
        }
        /// <summary>
        /// Change les mileos en fonction des couverts de OAD Mileos
        /// </summary>
        /// <param name="plotsChangedCrop">la liste des parcelles dont la culture a changé</param>
        /// <param name="lookupCrops">la liste des cultures</param>
        /// <returns>le résultat du traitement des mileos</returns>
        internal static Lanlavik.Data.BusinessResult PlotMileosTreatment(List<Plot> plotsChangedCrop, Lanlavik.PV.Common.List.Crop.LookupCropCollection lookupCrops)
        {
            var result = new Lanlavik.Data.BusinessResult();

            // A plot with no crop, or whose crop does not allow Mileos, has its Mileos data
            // deleted.
            HashSet<Guid> plotIdsForDeletePlotMileos = new HashSet<Guid>();
            foreach (Plot updatedPlot in plotsChangedCrop)
            {
                if (updatedPlot.PlotCrop.CropId.HasValue)
                {
                    var crop = lookupCrops.FirstOrDefault(x => x.Id == updatedPlot.PlotCrop.CropId.Value);

                    if (crop != null && PlotRule.IsOADMileosEnabled(updatedPlot.PlotDescription.OADPhytoKindIds, (PVPlotKinds)updatedPlot.PlotCrop.PVPlotKindId, crop.BotanicalSpeciesCode))
                    {
                        // An eligible plot always gets a fresh, empty Mileos record, so settings
                        // made for the previous crop are not kept.
                        updatedPlot.PlotMileos = new PlotMileos();
                    }
                    else
                    {
                        plotIdsForDeletePlotMileos.Add(updatedPlot.Id);
                    }
                }
                else
                {
                    plotIdsForDeletePlotMileos.Add(updatedPlot.Id);
                }
            }

            if (plotIdsForDeletePlotMileos.Count > 0)
            {
                Lanlavik.PV.Core.Parcels.Plot.PlotDalService.DeletePlotMileos(plotIdsForDeletePlotMileos, null, result);
            }

            // Plots queued for deletion are excluded, so one plot is never both deleted and added.
            result.Merge(Lanlavik.PV.Core.Parcels.Plot.PlotDalService.AddPlotMileos(plotsChangedCrop.Where(p => !plotIdsForDeletePlotMileos.Contains(p.Id)).Where(item => item.PlotMileos != null).Select(item => Tuple.Create(item.Id, item.PlotMileos)).ToList(), null));

            return result;
        }
        /// <summary>
        /// Met à jour la surface de la parcelle selon la parcelle mère + date de semis
        /// </summary>
        /// <param name="updatedPlots">la liste des mises à jour de parcelle</param>
        /// <param name="functions">les droits de l'utilisateur</param>
        /// <param name="mapObject">l'objet métier associé a la parcelle si l'objet existe</param>
        /// <param name="canAddFromReferential">booléen indiquant l'existence du droit de créatin</param>
        /// <param name="plotToUpdate">la parcelle a mettre à jour</param>
        private void UpdateUpdatedPlot(List<Plot> updatedPlots, List<FunctionPV> functions, PVMapObject mapObject, bool canAddFromReferential, Plot plotToUpdate)
        {
            // Nothing is carried over when the plot names no main plot.
            if (!GuidHelper.IsNullOrEmpty(plotToUpdate.PlotCrop.MainPlotId))
            {
                // Récupère la parcelle mère qui doit être mise à jour. When the main plot is not
                // part of this import, the plot itself stands in and keeps its own city.
                Plot mainPlotToUpdate = updatedPlots.FirstOrDefault(item => item.Id == plotToUpdate.PlotCrop.MainPlotId) ?? plotToUpdate;

                // modifie la parcelle liée avec les surfaces de sa parcelle mère
                this.UpdatePlot(plotToUpdate, mapObject, mainPlotToUpdate, canAddFromReferential, functions);

                // Récupère la parcelle mère pour lui mettre à mettre à jour sa date de semis si celle-ci a été mis à jour
                Plot mainPlot = updatedPlots.FirstOrDefault(item => item.Id == plotToUpdate.PlotCrop.MainPlotId);

                // modifie la date de semis de la parcelle mère en fonction de sa liée
                if (updatedPlots.FirstOrDefault(item => item.Id == plotToUpdate.PlotCrop.MainPlotId) != null)
                {
                    // The sowing date is updated only when the main plot is itself part of this
                    // import.
                    this.UpdateDatePlot(plotToUpdate, mainPlot);
                }
            }
        }
        private static void CheckCropAndVarietyLink(Lanlavik.Data.BusinessResult updatedBusinessResult, Plot plotToUpdate)
        {
            if (plotToUpdate.PlotCrop.VarietyId.HasValue && plotToUpdate.PlotCrop.CropId.HasValue)
            {
                ImportService importService = new ImportService();
                // A separate service instance is used because this method is static.
                if (!importService.CheckLinkBetweenCropAndVariety(plotToUpdate.PlotCrop.CropId.Value, plotToUpdate.PlotCrop.VarietyId.Value, out var checkBr))
                {
                    plotToUpdate.PlotCrop.VarietyId = null;
                }
                updatedBusinessResult.Merge(checkBr);
            }
        }

        private static void IsletsTreatment(Guid isletSheetId, List<Islet> isletToCreate, List<Guid> isletCreatedIds, Lanlavik.PV.Core.Parcels.Islet.IsletDalService isletDalService, Lanlavik.Data.BusinessResult updatedBusinessResult, Lanlavik.Data.BusinessResult br, Plot plotToUpdate)
        {
            // Islets are created only while neither result holds a violation, so a plot with
            // errors never creates one.
            if (!br.HasViolations() && !updatedBusinessResult.HasViolations())
            {
                Islet isletWithIdEqualsPlot = isletToCreate.FirstOrDefault(item => item.Id == plotToUpdate.PlotDescription.IsletId);

                // The list of created ids keeps an islet shared by several plots from being added
                // twice. It takes its city from the first plot that reaches it.
                if (isletWithIdEqualsPlot != null && !isletCreatedIds.Contains(isletWithIdEqualsPlot.Id))
                {
                    isletWithIdEqualsPlot.CityId = plotToUpdate.PlotDescription.CityId;
                    Lanlavik.Data.BusinessResult ouBr = new Lanlavik.Data.BusinessResult();
                    ouBr.Merge(isletDalService.AddIslets(new List<Islet>(isletWithIdEqualsPlot.Yield()), null, isletSheetId, null));

                    if (!ouBr.HasViolations())
                    {
                        // The id is recorded only after a successful add, so a failed islet can be
                        // retried by a later plot.
                        isletCreatedIds.Add(isletWithIdEqualsPlot.Id);
                    }
                    updatedBusinessResult.Merge(ouBr);
                }
            }
        }

        private static PVMapObject UpdatedPlotMapObjectsTreatment(List<PVMapObject> updatedMapObjects, PVMapObject mapObject, Plot plotToUpdate)
        {
            // The plot's map object is used only when the plot is its own main plot and its map
            // object is in the updated list. Otherwise null is returned.
            if (updatedMapObjects != null && plotToUpdate.PlotCrop.MainPlotId == plotToUpdate.Id && !GuidHelper.IsNullOrEmpty(plotToUpdate.MapObjectId) && updatedMapObjects.Exists(item => item.Id == plotToUpdate.MapObjectId))
            {
                mapObject = updatedMapObjects.First(item => item.Id == plotToUpdate.MapObjectId);
            }

            return mapObject;
        }

        private static List<Plot> UpdateLinkedPlot(Plot plotToUpdate, PlotDalService plotDalService, List<PVMapObject> updatedMapObjects, Guid plotSheetId)
        {
            Lanlavik.Data.BusinessResult dsBr = new Lanlavik.Data.BusinessResult();

            var plotIdCollection = new HashSet<Guid>(new List<Guid> { plotToUpdate.Id });
            PVMapObject mainMapObject = null;
            if (updatedMapObjects != null && updatedMapObjects.Count > 0)
            {
                mainMapObject = updatedMapObjects.FirstOrDefault(mapob => mapob.Id == plotToUpdate.MapObjectId);
            }

            List<Plot> deletedPlots = new List<Plot>();

            // The loaded plots get the edited plot's name, soil, city, islet and soil analysis.
            List<Plot> plotsToUpdate = plotDalService.LoadCyclePlotsLinked(plotIdCollection, PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSurface | PlotInfoLevels.IdPlotKind | PlotInfoLevels.MapInformations, dsBr).ToList();
            foreach (Plot plot in plotsToUpdate)
            {
                plot.PlotDescription.Name = plotToUpdate.PlotDescription.Name;
                plot.PlotDescription.SoilKindId = plotToUpdate.PlotDescription.SoilKindId;
                plot.PlotDescription.CityId = plotToUpdate.PlotDescription.CityId;
                plot.PlotDescription.IsletId = plotToUpdate.PlotDescription.IsletId;
                plot.PlotDescription.SoilAnalysisId = plotToUpdate.PlotDescription.SoilAnalysisId;
                if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.LINKED_CROP)
                {
                    plot.PlotDescription.OrganicAgricultureConductId = plotToUpdate.PlotDescription.OrganicAgricultureConductId;
                    List<PVMapObject> mapObjectWkbs = Lanlavik.PV.Core.Map.MapObjectDalService.LoadMapObjects(new List<Guid> { plot.MapObjectId, plotToUpdate.MapObjectId }, plotSheetId, dsBr);
                    // A linked-crop plot whose shape differs from the main plot is left out of the
                    // save. When either map object cannot be loaded, the count is not 2 and the
                    // plot stays in.
                    if (mapObjectWkbs.Count == 2 && !CompareGeo(mapObjectWkbs[0], mapObjectWkbs[1]))
                    {
                        deletedPlots.Add(plot);
                        continue;
                    }

                }
                else
                {
                    // Plots that are not linked crops take the main plot's surfaces directly.
                    plot.PlotSurfaces = plotToUpdate.PlotSurfaces;
                }

                //On met a jour l'id de l'objet graphique a la fin du traitement
                if (mainMapObject != null)
                {
                    //Dans tous les cas on refait une copie pour eviter que 2 parcelles aient la meme geométrie
                    if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.COVER_CROP || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.LINKED_CROP)
                    {
                        // Each cover or linked plot gets its own copy of the main geometry, so two
                        // plots never hold the same map object.
                        PVMapObject mapObjectLinked = mainMapObject.Clone();

                        //la parcelle liée possede déjà un objet métier on ne fait que mettre a jour l'id

                        if (!GuidHelper.IsNullOrEmpty(plot.MapObjectId))
                        {
                            mapObjectLinked.Id = plot.MapObjectId;
                        }
                        else
                        {
                            //on genere l'id du nouvel objet métier avant de le grerer a la fin
                            mapObjectLinked.Id = Guid.NewGuid();

                            //on met à jour l'id sur la parcelle liée
                            plot.MapObjectId = mapObjectLinked.Id;
                        }

                        // updatedMapObjects is not null here, because mainMapObject is only set
                        // from a non-empty list. The check stops the same id from being added
                        // twice.
                        if (!updatedMapObjects.Any(item => item.Id == mapObjectLinked.Id))
                        {
                            updatedMapObjects.Add(mapObjectLinked);
                        }
                    }
                }

            }

            // This removes the plots only from the list to save. It does not delete them.
            DeletePlots(deletedPlots, plotsToUpdate);

            return plotsToUpdate;
        }

        private static void DeletePlots(List<Plot> deletedPlots, List<Plot> linkedPlots)
        {
            if (deletedPlots.Count > 0)
            {
                foreach (var plot in deletedPlots)
                {
                    linkedPlots.Remove(plot);
                }
            }
        }
        private static bool CompareGeo(Lanlavik.PV.Common.Map.PVMapObject mapObjectId1, Lanlavik.PV.Common.Map.PVMapObject mapObjectId2)
        {
            var geoMainPlot = PVMapObjectToGeoObject(mapObjectId1);
            var geoLinkedPlot = PVMapObjectToGeoObject(mapObjectId2);
            // A missing geometry counts as "different".
            if (geoMainPlot == null || geoLinkedPlot == null)
            {
                return false;
            }
            // A strict comparison: any difference in the geometry counts as different.
            return GeometryEquals.Strict(geoMainPlot.Geometry, geoLinkedPlot.Geometry);
        }

        /// <summary>
        /// Convertit un objet cartographique en objet géographique
        /// </summary>
        /// <param name="pvMapObject">L'objet cartographique</param>
        /// <returns>L'objet géographique</returns>
        public static GeoObject PVMapObjectToGeoObject(Lanlavik.PV.Common.Map.PVMapObject pvMapObject)
        {
            GeometryBase geometry = GeometryBase.FromWKB(pvMapObject.Wkb, pvMapObject.SrsId);
            // Both single surfaces and multipolygons count as surfaces.
            bool isSurface = geometry is Lanlavik.IC.Core.Geometries.Surface || geometry is Lanlavik.IC.Core.Geometries.MultiPolygon;
            GeoObject geoObject = new GeoObject(pvMapObject.Id, geometry, pvMapObject.IdAspect, Guid.Empty, isSurface, new Lanlavik.IC.Core.Geometries.Label(pvMapObject.Label), (Lanlavik.IC.Core.LabelPosition)null);

            if (pvMapObject.LabelPosition != null)
            {
                geoObject.LabelPosition = new Lanlavik.IC.Core.LabelPosition(pvMapObject.LabelPosition.Anchor, pvMapObject.LabelPosition.Base);
            }

            return geoObject;
        }

        /// <summary>
        /// Charge et met à jour les objectifs de rendements et unités associé en fonction des cultures.
        /// </summary>
        /// <param name="plot">La parcelle</param>
        /// <param name="lookupCrops">La liste des cultures</param>
        private Lanlavik.Data.BusinessResult ManageDefaultObjectiveYieldAndYieldUnit(Plot plot, ref LookupCropCollection lookupCrops)
        {
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();


            Lanlavik.PV.Common.List.Crop.LookupCrop pvCrop = null;

            // Chargement en fonction de la culture
            if (plot.PlotCrop != null && !plot.PlotCrop.CropId.IsNullOrEmpty())
            {
                // Defaults fill only missing values. A yield or unit already given in the import
                // is never overwritten.
                if (plot.PlotCrop.YieldUnitId.IsNullOrEmpty() || !plot.PlotCrop.ObjectiveYield.HasValue)
                {
                    //=> L'UNITE OU LE RENDEMENT OBJECTIF SONT NON RENSEIGNÉS
                    //On recherche les paramètres par défaut dans la culture
                    if (lookupCrops == null)
                    {
                        LookupCropFilter lookupCropFilter = new LookupCropFilter { LoadingLevel = LoadingLevel.Limited, CropInfoLevels = LookupCropInfoLevels.IdLabelImportKey | LookupCropInfoLevels.ReferentialInformations, DataKinds = DataKinds.Enriched, DisplayAllOnList = true };
                        // The out parameter replaces result, so a load failure is what this method
                        // returns.
                        lookupCrops = new Lanlavik.PV.Core.List.LoadListService().LoadCrops(lookupCropFilter, null, out result);
                    }
                    //La collection chargée pour récupérer les informations par défaut est filtré sur Enriched (base + VC).
                    // Il n'est pas possible de remonter grace a cette dernière un lookupcrop de typa UserCrop.
                    pvCrop = lookupCrops.FirstOrDefault(x => x.Id == plot.PlotCrop.CropId);
                    //L'unité
                    if (plot.PlotCrop.YieldUnitId.IsNullOrEmpty() && pvCrop != null && !pvCrop.YieldUnitId.IsNullOrEmpty())
                    {
                        plot.PlotCrop.YieldUnitId = pvCrop.YieldUnitId;
                    }
                    //Le rendement
                    if (!plot.PlotCrop.ObjectiveYield.HasValue)
                    {
                        if (pvCrop != null && pvCrop.ObjectiveYield.HasValue)
                        {
                            plot.PlotCrop.ObjectiveYield = pvCrop.ObjectiveYield;
                        }
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
