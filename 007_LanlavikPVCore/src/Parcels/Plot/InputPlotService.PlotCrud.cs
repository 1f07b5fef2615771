using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Common.Map;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        /// <summary>
        /// Writes the updated plots and map objects in four steps: fill in missing rule results,
        /// recompute fertilising methods, record method changes in changes, then persist. It
        /// returns early, without any writes, on null or empty input and after any failed step.
        /// </summary>
        static private void UpdateImpl(List<Common.Parcels.Plot.Plot> updatedPlots, List<PVMapObject> updatedMapObjects, Dictionary<Guid, Common.Parcels.Plot.Plot> unmodifiedPlots, PlotInfoLevels infoLevels, Guid sheetId, PlotChanges changes, ConnectBase conn, BusinessResult br)
        {
            if (updatedPlots.IsNullOrEmpty())
            {
                return;
            }

            //Complet des résultats manquants (le backoffice peut renvoyer des résultats incomplets de règles)
            br.Merge(PlotFertiEngineHelperService.GetPlotResult(updatedPlots.Where(item => !FertilizingRule.HasPlotResult(item)).ToList(), conn as Connect));
            if (!br.IsSuccess)
                return;

            //Calcul des plots dont il faut mettre à jour les méthodes
            List<Common.Parcels.Plot.Plot> plotsForMethodComputation = FertilizingRule.GetPlotsForFertiComputation(unmodifiedPlots, updatedPlots).ToList();
            if (plotsForMethodComputation.Count != 0)
            {
                PlotFertiEngineHelperService plotEngineHelper = new PlotFertiEngineHelperService();
                plotEngineHelper.ComputePlotsFertiMethod(plotsForMethodComputation, conn as Connect);
            }

            //MAJ des méthodes pour déclencher ou non les notifications
            foreach (Common.Parcels.Plot.Plot updatedPlot in updatedPlots)
            {
                Common.Parcels.Plot.Plot unmodifiedPlot = null;
                if (unmodifiedPlots.TryGetValue(updatedPlot.Id, out unmodifiedPlot))
                {
                    FertilizingRule.VerifyPlotMethodChanges(updatedPlot, unmodifiedPlot);
                    FertilizingRule.UpdatePlotChangeMethods(changes, updatedPlot);
                }
            }

            //MAJ en base
            PlotDalService plotDalService = new PlotDalService();
            br.Merge(plotDalService.UpdatePlots(new PlotFilter(), updatedPlots, updatedMapObjects, sheetId, infoLevels, changes, conn as Connect));
            if (!br.IsSuccess)
                return;

            // Raster data is removed only for plots that already existed and whose farm id has
            // changed. A plot missing from unmodifiedPlots is treated as new, so its rasters are
            // kept.
            IntraPlotRasterDalService.DeleteIntraPLotRasterWithTilesFromPlotIds(updatedPlots.ToList().Where(item => unmodifiedPlots.TryGetValue(item.Id, out Common.Parcels.Plot.Plot value) && value.PlotDescription.FarmId != item.PlotDescription.FarmId).Select(item => item.Id).ToList(), br, conn);
        }

        /// <summary>
        /// Deletes plots that are not blocked by their usages. Existing usage violations are always
        /// reported back through br, even when the delete goes ahead.
        /// </summary>
        static private void DeleteImpl(HashSet<Guid> deletedIds, bool excludePlotsHavingUsingWarning, ConnectBase conn, BusinessResult br)
        {
            if (deletedIds.IsNullOrEmpty())
            {
                return;
            }

            // Usage violations go into a separate result, so the filtering below can inspect them
            // before they are merged into the caller's result.
            BusinessResult tmpBrForCheckPlotsUsed = new BusinessResult();
            PlotRuleService.CheckPlotsUsed(deletedIds, conn, tmpBrForCheckPlotsUsed);

            List<int> badViolations = new List<int>(2);
            badViolations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
            badViolations.Add(BusinessErrorKindsPV.EntityRef.UsingWarning);
            // If any violation other than a usage error or usage warning is found, nothing is
            // deleted at all. The violations are still merged into br at the end.
            if (tmpBrForCheckPlotsUsed.AllViolationsExcept(badViolations).Count == 0)
            {
                if (tmpBrForCheckPlotsUsed.EntitiesRef.Count > 0)
                {
                    BusinessViolationCollection violations = tmpBrForCheckPlotsUsed.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError);
                    if (violations != null)
                    {
                        foreach (BusinessViolation violation in violations)
                        {
                            // Plots that have a usage error are always kept. For example, if 3 ids
                            // are requested and 1 has a usage error, only 2 are deleted. The ids
                            // are removed from the caller's set, so the caller sees the change.
                            deletedIds.Remove((Guid)violation.EntityRefKey["Id"]);
                        }
                    }

                    // Usage warnings block deletion only when the caller asks for it. Otherwise
                    // plots with only a warning are still deleted.
                    if (excludePlotsHavingUsingWarning)
                    {
                        violations = tmpBrForCheckPlotsUsed.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingWarning);
                        if (violations != null)
                        {
                            foreach (BusinessViolation violation in violations)
                            {
                                deletedIds.Remove((Guid)violation.EntityRefKey["Id"]);
                            }
                        }
                    }
                }

                // Skip the delete call when every requested plot has been excluded.
                if (deletedIds.Count != 0)
                {
                    PlotFilter filter = new PlotFilter();
                    // The deletion is physical, so the rows are removed rather than flagged.
                    PlotDalService.DeletePlots(filter, deletedIds, DeleteKinds.Physical, conn, br);
                }
            }

            br.Merge(tmpBrForCheckPlotsUsed);
        }


        /// <summary>
        /// Ajoute une liste de parcelles
        /// </summary>
        /// <param name="plots">La liste des parcelles à ajouter</param>
        /// <param name="addedMapObjects"></param>
        /// <returns>Résultat d'ajout de la ou les parcelle(s)</returns>
        public BusinessResult<List<PlotChange>> AddPlots(PlotCollection plots, List<PVMapObject> addedMapObjects)
        {
            // Adding is done through Update, with the plots passed in the added slot and no delete
            // ids.
            return Update(plots, addedMapObjects, null, null, PlotInfoLevels.Nothing, null);
        }

        /// <summary>
        /// Charge la liste des parcelles en fonction d'un filtre.
        /// </summary>
        /// <param name="plotFilter">Un filtre sur les parcelles.</param>
        /// <param name="infoLevels">Les sous-objets à charger</param>
        /// <param name="plotAndIsletDomainCount">Le nombre de parcelles et d'îlots sur le domaine du filtre.</param>
        /// <returns>La liste des parcelles.</returns>
        public BusinessResult<PlotCollection> LoadPlots(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount)
        {
            return LoadPlotsByBlocks(plotFilter, infoLevels, out plotAndIsletDomainCount);
        }

        /// <summary>
        /// Charge la liste des parcelles en fonction d'un filtre.
        /// </summary>
        /// <param name="plotFilter">Un filtre sur les parcelles.</param>
        /// <param name="infoLevels">Les sous-objets à charger</param>
        /// <param name="plotAndIsletDomainCount">Le nombre de parcelles et d'îlots sur le domaine du filtre.</param>
        /// <returns>La liste des parcelles.</returns>
        public BusinessResult<PlotCollection> LoadPlotsByBlocks(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount)
        {
            ParameterHelper.CheckNullParameter(plotFilter.LoadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(infoLevels, "PlotInfoLevels");
            // For list-level loading, the ids to load are required. For other levels, only the
            // filter itself is checked.
            if (plotFilter.LoadingLevel == LoadingLevel.ListKey || plotFilter.LoadingLevel == LoadingLevel.List)
            {
                ParameterHelper.CheckNullParameter(plotFilter.Ids, "plotIds");
            }
            else
            {
                ParameterHelper.CheckNullParameter(plotFilter, "plotFilter");
            }

            PlotDalService serv = new PlotDalService();
            plotAndIsletDomainCount = 0;

            if (plotFilter.DefaultFilterSettings != null
                && plotFilter.DefaultFilterSettings.FarmIds != null)
            {
                // The count covers both plots and islets of the filter's farms, and is used to
                // size the loading progress. Any count error is dropped here, and only the value
                // is kept.
                plotAndIsletDomainCount = PlotAndIsletCount(plotFilter.DefaultFilterSettings.FarmIds).Value;
            }

            BusinessResult<PlotCollection> result = new BusinessResult<PlotCollection>();
            result.Value = new PlotCollection();
            using (Connect conn = new Progiciel.Data.Connect())
            {
                conn.Open();
                serv.Load(plotFilter, infoLevels, result.Value, conn, result);
            }
            return result;
        }

        /// <summary>
        /// Retourne le nombre de parcelles et d'îlots sur le domaine du filtre (pour l'initialisation de la progress bar du chargement)
        /// </summary>
        /// <param name="farmIds">Ids des agriculteurs du filtre</param>
        /// <returns></returns>
        public BusinessResult<int> PlotAndIsletCount(List<Guid> farmIds)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            BusinessResult tempBruPlotCount = new BusinessResult();
            BusinessResult tempBruIsletCount = new BusinessResult();

            // Plot and islet counts use separate results, so a failure in one does not stop the
            // other from running. Both are merged afterwards. For example, 40 plots and 12 islets
            // give 52.
            result.Value = PlotDalService.CountFarmPlots(farmIds, null, null, PVPlotKinds.Plot, false, tempBruPlotCount) +
                            (new IsletDalService()).CountFarmIslets(farmIds, null, tempBruIsletCount);

            result.Merge(tempBruPlotCount);
            result.Merge(tempBruIsletCount);
            return result;
        }

        /// <summary>
        /// Donne le seuil utilisé dans les vues pour fixer la limite du nombre de parcelles chargées dans le graphique de saisie
        /// </summary>
        /// <returns></returns>
        public BusinessResult<int> InputThreshold()
        {
            BusinessResult<int> result = new BusinessResult<int>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                result.Value = PlotDalService.InputThreshold(session.Connection as Connect, result);
                // The session is completed only on success. Otherwise it is left uncompleted.
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Compte la liste des parcelles en fonction d'un filtre.
        /// </summary>
        /// <param name="filter">Un filtre sur les parcelles.</param>
        /// <returns>Le nombre de parcelles satisfaisant les critères du filtre</returns>
        public BusinessResult<int> Count(PlotFilter filter)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(result))
            {
                result.Value = PlotDalService.Count(filter, session.Connection, result);
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Charge la liste des parcelles en fonction d'un filtre.
        /// </summary>
        /// <param name="filter">Un filtre sur les parcelles.</param>
        /// <param name="infoLevels">Les informations exigés comme retour de la méthode.</param>
        /// <returns>Liste de parcelles.</returns>
        public BusinessResult<List<Common.Parcels.Plot.Plot>> Load(PlotFilter filter, PlotInfoLevels infoLevels)
        {
            BusinessResult<List<Common.Parcels.Plot.Plot>> result = new BusinessResult<List<Common.Parcels.Plot.Plot>>();
            using (Connect conn = new Progiciel.Data.Connect())
            {
                conn.Open();
                PlotDalService serv = new PlotDalService();
                result.Value = new List<Common.Parcels.Plot.Plot>();
                serv.Load(filter, infoLevels, result.Value, conn, result);
            }
            return result;
        }

        public BusinessResult<PlotCollection> LoadCyclePlotsLinked(HashSet<Guid> ids, PlotInfoLevels infoLevels)
        {
            BusinessResult<PlotCollection> result = new BusinessResult<PlotCollection>();
            BusinessResult tmpResult2 = new BusinessResult();
            result.Value = (new PlotDalService()).LoadCyclePlotsLinked(ids, infoLevels, tmpResult2);
            result.Merge(tmpResult2);
            return result;
        }

        /// <summary>
        /// Met à jour la liste des parcelles.
        /// </summary>
        /// <param name="plots">La liste des parcelles à mettre à jour.</param>
        /// <param name="mapObjects"></param>
        /// <param name="infoLevels">Les informations demandées qui ont été misent à jour en retour.</param>
        /// <returns>Résultat de mise à jour de la liste de parcelles.</returns>
        public BusinessResult<List<PlotChange>> UpdatePlots(PlotCollection plots, List<PVMapObject> mapObjects, PlotInfoLevels infoLevels)
        {
            return Update(null, null, plots, mapObjects, infoLevels, null);
        }

        /// <summary>
        /// Vérifie si les parcelles sont utilisées pour l'utilisateur courant
        /// </summary>
        /// <param name="plotIds">Les identifiants des parcelles.</param>
        /// <returns>Résultat de la vérificationn.</returns>
        public BusinessResult CheckPlotsUsed(HashSet<Guid> plotIds)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            BusinessResult result = new BusinessResult();
            PlotRuleService.CheckPlotsUsed(plotIds, null, result);
            return result;
        }

        /// <summary>
        /// Supprime les parcelles.
        /// </summary>
        /// <param name="plotIds">Les identifiants des parcelles.</param>
        /// <param name="excludePlotsHavingUsingWarning">Exclure les parcelles ayant des usages mettant un avertissement de suppression (les ilôts sont toujours supprimés)</param>
        /// <returns>Résultat de suppression.</returns>
        public BusinessResult DeletePlots(HashSet<Guid> plotIds, bool excludePlotsHavingUsingWarning = false)
        {
            // Deleting is done through the shared Update path. The change list is dropped, and
            // only the violations are returned.
            BusinessResult<List<PlotChange>> deleteResult = Update(null, null, null, null, PlotInfoLevels.Nothing, plotIds, excludePlotsHavingUsingWarning);
            BusinessResult result = new BusinessResult();
            result.Merge(deleteResult);
            return result;
        }

        /// <summary>
        /// Supprime les parcelles en fonction d'un filtre.
        /// </summary>
        /// <param name="filter">Un filtre sur les parcelles.</param>
        /// <returns>Résultat de suppression.</returns>
        public BusinessResult Delete(PlotFilter filter)
        {
            BusinessResult result = new BusinessResult();

            BusinessResult<List<Guid>> plotIdsResult = new BusinessResult<List<Guid>>();
            // If the ids cannot be loaded, the method returns before any delete is attempted.
            plotIdsResult.Value = PlotDalService.LoadPlotIds(filter, null, null, plotIdsResult);
            result.Merge(plotIdsResult);
            if (!result.IsSuccess)
                return result;

            return DeletePlots(new HashSet<Guid>(plotIdsResult.Value));
        }

        public BusinessResult PACCropSubstition(PlotCollection plots)
        {
            return PACCropSubstition(plots, true);
        }

        private static LookupCropCollection GetCropsFromPlots(PlotCollection plots)
        {
            // Grouping by crop id gives each crop id once, so it is loaded only once.
            var cropIds = plots.Where(x => !x.PlotCrop.CropId.IsNullOrEmpty()).GroupBy(x => x.PlotCrop.CropId.Value)
                               .Select(grp => grp.First().PlotCrop.CropId.Value);
            if (cropIds.Any())
            {
                LoadListService serv = new LoadListService();
                LookupCropFilter filter = new LookupCropFilter();

                filter.LoadingLevel = LoadingLevel.List;
                filter.IdsToLoad = new HashSet<Guid>(cropIds);
                filter.CropInfoLevels = LookupCropInfoLevels.Nothing;
                filter.DataKinds = DataKinds.Actives;
                // Only active crops are loaded, so plots whose crop is inactive get no match.
                // Errors from this load are not passed on to the caller.
                return serv.LoadCrops(filter, null, out BusinessResult br);
            }
            return new LookupCropCollection();
        }

        /// <summary>
        /// Associe correctement le CropPAC à partir de la culture PV associée.
        /// </summary>
        /// <param name="plots">Les parcelles</param>
        public BusinessResult PACCropSubstition(PlotCollection plots, bool update)
        {
            BusinessResult result = new BusinessResult();
            LookupCropCollection cropCollection = GetCropsFromPlots(plots);

            if (cropCollection.Any())
            {
                Dictionary<Guid, Guid?> cropAndPACCropId = cropCollection.ToDictionary(x => x.Id, x => x.PACCropId);
                var changedPACCrops = new List<Tuple<Common.Parcels.Plot.Plot, Guid?>>();
                foreach (var plot in plots)
                {
                    // The subsidy crop is taken from the plot's crop only when the crop has one.
                    if (plot.PlotPAC != null && !plot.PlotCrop.CropId.IsNullOrEmpty() && cropAndPACCropId.ContainsKey(plot.PlotCrop.CropId.Value) && !cropAndPACCropId[plot.PlotCrop.CropId.Value].IsNullOrEmpty())
                    {
                        var oldPACCropId = plot.PlotPAC.PACCropId;
                        plot.PlotPAC.PACCropId = cropAndPACCropId[plot.PlotCrop.CropId.Value];
                        changedPACCrops.Add(Tuple.Create(plot, oldPACCropId));
                    }
                    else if (plot.PlotPAC != null)
                    {
                        // In every other case, including a crop that was not loaded, the subsidy
                        // crop is cleared and the subsidy data reset. Plots without subsidy data
                        // are left as they are.
                        plot.PlotPAC.PACCropId = null;
                        ResetPACData(plot);
                    }
                }
                // The old values are passed on, so changes that depend on the previous subsidy
                // crop can be handled before the specification is aligned.
                PACCropIdChanged(changedPACCrops);
                plots = SetPACSpecificationId(plots, cropCollection);

                if (update)
                {
                    result.Merge(UpdatePlots(plots, new List<PVMapObject>(), PlotInfoLevels.PlotPAC));
                }
                // Entity reference violations from the update are not returned to the caller.
                result.EntitiesRef.Clear();
            }
            return result;
        }

        private static PlotCollection SetPACSpecificationId(PlotCollection plots, LookupCropCollection crops)
        {
            foreach (var plot in plots)
            {
                if (plot.PlotPAC != null
               && !plot.PlotCrop.CropId.IsNullOrEmpty())
                {
                    var crop = crops.Find(x => x.Id.IsEqual(plot.PlotCrop.CropId.Value));
                    // The specification is copied only when the plot's subsidy crop still equals
                    // the crop's subsidy crop, so a subsidy crop chosen by hand keeps its own
                    // specification.
                    if (crop != null && !crop.PACSpecificationId.IsNullOrEmpty() && plot.PlotPAC.PACCropId.IsEqual(crop.PACCropId))
                    {
                        plot.PlotPAC.PACSpecificationId = crop.PACSpecificationId;
                    }
                }
            }
            return plots;
        }

        private static void SetPACSpecificationId(Common.Parcels.Plot.Plot plot, LookupCrop crop, LookupPACCrop pacCrop)
        {
            if (plot.PlotPAC != null)
            {
                // When the subsidy crop matches the crop's, the crop's specification is used, even
                // if it is empty. Otherwise the subsidy crop's default specification is used if it
                // has one. If neither applies, the specification is left as it is.
                if (crop != null
                    && !plot.PlotPAC.PACCropId.IsNullOrEmpty() && !crop.PACCropId.IsNullOrEmpty() && plot.PlotPAC.PACCropId.IsEqual(crop.PACCropId))
                {
                    plot.PlotPAC.PACSpecificationId = crop.PACSpecificationId;
                }
                else if (pacCrop != null && !pacCrop.DefaultPACSpecificationId.IsNullOrEmpty())
                {
                    plot.PlotPAC.PACSpecificationId = pacCrop.DefaultPACSpecificationId;
                }
            }
        }

        #region Mise à jour par lot

        public List<Guid> UpdatePlotsWithGroupedPlot(HashSet<Guid> plotIds, GroupedPlot groupedPlotData, GroupedPlotInfoLevel infoLevel, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Errors are reported through businessResult, and the returned ids come from the
            // updater.
            var updater = new GroupedPlotsUpdater() { BusinessResult = businessResult };
            return updater.Update(plotIds, groupedPlotData, infoLevel);
        }


        #endregion
    }
}
