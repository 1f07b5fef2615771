/*
 * Saves the plot grid's pending additions, edits and deletions through the plot service, then
 * updates the in-memory plots from the result. GetAddedPlots, GetModifiedPlots and
 * GetDeletedPlotIds split the current items into added, updated and deleted sets. SaveDelete and
 * SaveUpdates send these sets and merge every outcome into one shared BusinessResult. SaveUpdates
 * returns PlotChange records, and ApplyChanges writes them back through the WithoutEdit setters.
 * The methods share module state: _plotPACIdsToDelete, _idsToReload, _stopwatch,
 * UnfilteredPlotsCount and IsNextUndersownPlotAdded. GetModifiedPlots must read
 * IsNextUndersownPlotAdded before GetAddedPlots clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Trace = Lanlavik.Diagnostics.Trace;

    public partial class InputPlotModule
    {
        /// <summary>
        /// Moves the grid to a faulty plot after a failed save, but only when the current plot
        /// shows no error or warning of its own or on its properties. If there is no current item,
        /// or no plot has a property error, the position does not change.
        /// </summary>
        private void SetPositionOnError(BusinessResult businessResult)
        {
            if (businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                if (CurrentItems.CurrentItem != null)
                {
                    if (!CurrentItems.CurrentItem.HasViolation(BusinessViolationLevel.Error) &&
                        !CurrentItems.CurrentItem.HasViolation(BusinessViolationLevel.Warning) &&
                        !CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Error) &&
                        !CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Warning))
                    {
                        // Only property-level errors are searched here, not entity-level ones, and
                        // the first match in grid order wins.
                        var countEdiViolationPlot = CurrentItems.FirstOrDefault(item => item.HasPropertiesViolation(BusinessViolationLevel.Error));

                        if (countEdiViolationPlot != null)
                        {
                            CurrentItems.MoveCurrentTo(countEdiViolationPlot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the changes computed by the server onto the matching current plots through the
        /// WithoutEdit setters.
        /// </summary>
        private void ApplyChanges(IReadOnlyCollection<PlotChange> changes)
        {
            // An empty collection returns before the lookup is built.
            if (changes.Count == 0)
            {
                return;
            }

            // ToDictionary throws on a repeated key, so any changes that share an Id must be equal
            // under PlotChangeComparer to be collapsed first.
            var changesLookup = changes.Distinct(new PlotChangeComparer()).ToDictionary(item => item.Id);

            // Plots with no entry are left as they are, and changes whose Id matches no current
            // plot are ignored.
            foreach (var plot in CurrentItems)
            {
                PlotChange change;
                if (changesLookup.TryGetValue(plot.Id, out change))
                {
                    // Each section below is applied only when it is non-null, so a null section
                    // keeps the plot's existing value.
                    if (change.EdiCode != null)
                    {
                        plot.PlotDescription.SetValueWithoutEdit(PlotDescriptionView.EDICodeProperty, change.EdiCode);
                    }

                    if (change.Crop != null)
                    {
                        plot.PlotCrop.SetPropertiesWithoutEdit(change.Crop);
                    }

                    if (change.CropCycle != null)
                    {
                        plot.SetPropertiesWithoutEdit(change.CropCycle);
                    }

                    if (change.PlotPtAnalysis != null)
                    {
                        plot.SetPropertiesWithoutEdit(change.PlotPtAnalysis);
                    }

                    if (change.Specifications != null)
                    {
                        plot.SetPropertiesWithoutEdit(change.Specifications);
                    }

                    if (change.PlantedGrapesChanged)
                    {
                        // When the flag is set, the planted grapes list is reset to null instead
                        // of being patched.
                        plot.SetValueWithoutEdit(PlotView.PlantedGrapesProperty, (IList<PlantedGrape>)null);
                    }

                    // Unlike the sections above, these six method ids have no null check, so every
                    // matched change overrides all six.
                    plot.PlotDescription.PlotNResult.SetMethodIdWithoutEdit(change.NMethodId);
                    plot.PlotDescription.PlotPResult.SetMethodIdWithoutEdit(change.PMethodId);
                    plot.PlotDescription.PlotKResult.SetMethodIdWithoutEdit(change.KMethodId);
                    plot.PlotDescription.PlotMGResult.SetMethodIdWithoutEdit(change.MGMethodId);
                    plot.PlotDescription.PlotSResult.SetMethodIdWithoutEdit(change.SMethodId);
                    plot.PlotDescription.PlotCaOResult.SetMethodIdWithoutEdit(change.CaOMethodId);
                }
            }
        }

        /// <summary>
        /// Persists PAC deletions, surfaces or full plot updates, reloads planted grape data and
        /// sends notifications. It returns the server's PlotChange list, which is empty whenever
        /// the update call fails or does not run.
        /// </summary>
        private List<PlotChange> SaveUpdates(BusinessResult businessResult, List<Common.Parcels.Plot.Plot> addedPlots, List<Common.Parcels.Plot.Plot> updatedPlots)
        {
            var changes = new List<PlotChange>();

            // An already failed result returns an empty list, so ApplyChanges has nothing to
            // apply.
            if (!businessResult.IsSuccess)
            {
                return changes;
            }

            // The pending PAC ids are cleared after the call whatever its outcome, so they are not
            // sent a second time.
            if (_plotPACIdsToDelete.Count > 0)
            {
                //ça pourrait être fait dans le apply pour directement avoir toutes les modif en une seule transaction mais le save actuel fonctionne avec une PV_UpdateTransaction manuelle alors qu'on a ici besoin de pvUpdateTransaction
                businessResult.Merge(ServiceProviderHelper<IInputPlotService>.Instance.DeletePlotPACs(_plotPACIdsToDelete));
                _plotPACIdsToDelete.Clear();
            }

            // Checked again because the PAC deletion may have added a failure.
            if (!businessResult.IsSuccess)
            {
                return changes;
            }

            var chrono = Stopwatch.StartNew();

            // Copies are taken so that clearing updatedPlotsToSave below leaves the caller's list
            // intact; the later notifications and counts use the original lists.
            var addedPlotsToSave = addedPlots.ToList();
            var updatedPlotsToSave = updatedPlots.ToList();

            // récupération des formes créées pour les parcelles ajoutées
            var addedMapObjects = GetAddedMapObjects();
            var modifiedMapObjects = GetModifiedMapObjects();

            // With SNASubstractTool present, updated plots send only their surface, and
            // updatedPlotsToSave is then emptied. The batched Update below then runs only if plots
            // were added. A surface of 3 with a conversion factor of 2 is sent as 6.
            if (SNASubstractTool != null && updatedPlots.Count != 0)
            {
                // Ce traitement est réalisé manuellement car le mode ApplyTransaction est géré manuellement (pas de Binding)
                // La logique de conversion est ainsi téléportée de PlotSurfacesView.OnEditEnded(PlotSurfacesView item) à InputPlotModule.SaveUpdates(BusinessResult businessResult, List<Common.Parcels.Plot.Plot> addedPlots, List<Common.Parcels.Plot.Plot> updatedPlots)
                var unitConversion = PlotUnit.Conversion;

                // Both spreading-surface collections are sent as null; only Surface carries a
                // value.
                var surfaces = updatedPlotsToSave
                    .Select(
                        item =>
                            Tuple.Create(item.Id,
                                new PlotSurfaces()
                                {
                                    PlotZNTSpreadingSurfaces = null,
                                    PlotSPESpreadingSurfaces = null,
                                    Surface = item.PlotSurfaces.Surface * unitConversion
                                }))
                    .ToList();

                businessResult.Merge(ServiceProviderHelper<IInputPlotService>.Instance.UpdateSurfaces(surfaces)); // il ne faut pas document.save ensuite
                updatedPlotsToSave.Clear();
            }

            // on traite à part le Update pour ne pas avoir des updates 1 par 1 (pbm de perfo en v9)
            if (addedPlotsToSave.Count != 0 || updatedPlotsToSave.Count != 0)
            {
                // Info levels come from every current plot that is being edited or is already
                // modified, plus ModifiedMapObjectIds, and not only from the lists passed in.
                var plotInfoLevelsCalculator =
                    new PlotInfoLevelsCalculator(CurrentItems.Where(plot => plot.IsModifying || plot.IsModified), ModifiedMapObjectIds);

                var plotInfoLevels = plotInfoLevelsCalculator.CalculatePlotInfoLevels();

                // One batched call sends added and updated plots together; its changes are kept
                // only if it succeeds with a non-null value.
                var result = ServiceProviderHelper<IInputPlotService>.Instance.Update(addedPlotsToSave, addedMapObjects, updatedPlotsToSave, modifiedMapObjects, plotInfoLevels, null, false);
                businessResult.Merge(result);
                if (result.IsSuccess && result.Value != null)
                {
                    changes = result.Value;
                }
            }

            // mise a jour des parcellaires dans les microServices
            if (modifiedMapObjects.Count != 0)
            {
                // Uses the original updatedPlots even when the surface path emptied the copy, and
                // keeps only plots whose PlantedGrapes list is non-null.
                var plantedModifiedIds = updatedPlots.Where(item => item.PlantedGrapes != null).Select(item => item.Id);
                LoadPlantedGrapeData(new HashSet<Guid>(plantedModifiedIds), businessResult);
            }

            // Deleted ids are handled in SaveDelete, so an empty array is passed here; the method
            // itself returns early when the result has failed.
            NotifySpotifarmModifiedPlots(businessResult, addedPlots.Concat(updatedPlots), Array.Empty<Guid>());

            // Grows by the number of added plots whether or not the save succeeded.
            UnfilteredPlotsCount += addedPlots.Count;

            // After an addition, the default farm filter follows the farm of the current plot.
            if (addedPlots.Count != 0 && CurrentItems.CurrentItem != null)
            {
                DefaultFilterSettingsHelper.SetDefaultFarmId(PlotFilter.DefaultFilterSettings, CurrentItems.CurrentItem.PlotDescription.FarmId);
            }

            // The two refresh notifications are sent only if the whole save succeeded.
            if (businessResult.IsSuccess)
            {
                NotifyUpdates(StateContextInfoLevel.NewEntity);
                NotifyUpdates(StateContextInfoLevel.NewCrop);
            }

            chrono.Stop();

            // The metric's Count is taken from the original lists: added plus updated.
            Diagnostic("InputPlotModule.SaveUpdates", chrono, addedPlots.Count + updatedPlots.Count);

            return changes;
        }

        /// <summary>
        /// For each plot, the year and farm are looked up, and the computed payload is paired with
        /// the IsSendable flag. Everything is sent in one Modify call, followed by Delete. Nothing
        /// is sent when the result has failed or there is no sender.
        /// </summary>
        private void NotifySpotifarmModifiedPlots(BusinessResult businessResult, IEnumerable<Common.Parcels.Plot.Plot> addedOrUpdatedPlots, IEnumerable<Guid> deletedIds)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (SpotifarmSender == null)
            {
                return;
            }

            var plots = new List<(Core.Spotifarm.Detail.PlotChange plot, bool exportable)>();
            foreach (var plot in addedOrUpdatedPlots)
            {
                var harvestYear = LookupHarvestYearDataProvider.GetEntity(plot.PlotDescription.HarvestYearId).YearId;
                var farm = LookupFarmDataProvider.GetEntity(plot.PlotDescription.FarmId);
                var isStateValid = SpotifarmSender.IsSendable(plot);
                var sendableData = SpotifarmSender.ComputePlot(plot, harvestYear, farm);
                plots.Add((sendableData, isStateValid));
            }

            SpotifarmSender.Modify(plots);

            // Delete is called even when deletedIds is empty.
            SpotifarmSender.Delete(deletedIds);
        }

        /// <summary>
        /// Raises a full plot filter notification tagged with the given info level.
        /// </summary>
        private void NotifyUpdates(StateContextInfoLevel infoLevel)
        {
            var args = PlotBusinessFilterNotifierEventArgs.Full();
            args.Action = infoLevel;
            InstanceFor<UINotifier<PlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.PlotBusinessFilterNotifierDescription).Notify(args);
        }

        /// <summary>
        /// Records the elapsed seconds under the given metric name, with Count formatted in the
        /// invariant culture.
        /// </summary>
        private static void Diagnostic(string traceMetricName, Stopwatch chrono, long propertyCountValue)
        {
            TraceMetricParameters traceParameters = new TraceMetricParameters();
            traceParameters.SetProperty("Count", propertyCountValue.ToString(CultureInfo.InvariantCulture));
            Trace.TrackMetric(traceMetricName, chrono.Elapsed.TotalSeconds, traceParameters);
        }

        /// <summary>
        /// Deletes plots through PlotDeleteManager, leaving out ids that are blocked by usage
        /// violations. It then clears related data for the plots that were actually removed and
        /// queues the blocked ids for reload.
        /// </summary>
        private void SaveDelete(BusinessResult businessResult, HashSet<Guid> deletedPlotIds)
        {
            if (deletedPlotIds.Count == 0)
            {
                return;
            }

            var plotDeleteManager = new PlotDeleteManager(this);

            var deleteResult = plotDeleteManager.DeleteEntities(deletedPlotIds);

            bool canIgnoreViolations;

            // canIgnoreViolations is true only for an external organisme whose function "129" is
            // missing or not read-only. In that case, UsingWarning violations also block deletion
            // and are queued for reload.
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
            {
                var function = FunctionManager.Instance.GetFunction("129");

                //On vérifie si le media n'est pas accessible ou en mode lecture seule, alors on ne peux pas modifier la fiche et on affiche le message de warning. (En général, un organisme ne gère pas les fiches d'un autre.)
                if (function == null)
                {
                    canIgnoreViolations = true;
                }
                else
                {
                    canIgnoreViolations = function.RightType != RightType.ReadOnly;
                }
            }
            else
            {
                canIgnoreViolations = false;
            }

            // Starts with every requested id; removing the blocked ones below leaves the ids that
            // were actually deleted.
            var idsForViolations = new HashSet<Guid>(deletedPlotIds);

            // The null-coalescing fallback gives an empty collection, so the loop below works when
            // there are no violations.
            var violations = deleteResult.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) ?? new BusinessViolationCollection();

            if (canIgnoreViolations)
            {
                violations.Merge(deleteResult.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingWarning));
            }

            foreach (var violation in violations)
            {
                // The cast assumes the "Id" key holds a Guid; any other type throws
                // InvalidCastException.
                idsForViolations.Remove((Guid)violation.EntityRefKey["Id"]);
            }

            // Example: 5 ids are requested and 2 are blocked, so 3 ids are sent to Spotifarm and
            // UnfilteredPlotsCount drops by 3. Nothing here runs if the delete has any error-level
            // violation.
            if (!deleteResult.HasViolations(BusinessViolationLevel.Error) && idsForViolations.Count > 0)
            {
                if (SpotifarmSender != null)
                {
                    SpotifarmSender.Delete(idsForViolations);
                }

                UnfilteredPlotsCount -= idsForViolations.Count;

                // Suppression des spécifications PAC associées aux parcelles supprimées,
                // car pas de suppression en cascade dans la base de données.
                DeletePACAssociatedPlotSpecifications(idsForViolations.ToList());

                // Action links that point at supports of deleted plots are removed from the
                // remaining plots' actions.
                var plotsWithActions = CurrentItems.Where(item => item.Actions != null && item.Actions.Any()).ToList();

                // Plot ids are mapped to support ids through DeletedEntities, so a plot missing
                // from that list adds no support id.
                var deletedSupportIds = new HashSet<Guid>(GetDeletedSupportIds(idsForViolations));

                foreach (var plot in plotsWithActions)
                {
                    foreach (var action in plot.Actions)
                    {
                        // ToList takes a snapshot first, because removing items from ActionPlots
                        // while enumerating it would throw.
                        foreach (var actionPlot in action.ActionPlots.Where(item => deletedSupportIds.Contains(item.SupportId)).ToList())
                        {
                            action.ActionPlots.Remove(actionPlot);
                        }
                    }
                }

                var notifierEventArgs = PlotBusinessFilterNotifierEventArgs.Full();
                notifierEventArgs.Action = StateContextInfoLevel.DeletePlots;
                InstanceFor<UINotifier<PlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.PlotBusinessFilterNotifierDescription).Notify(notifierEventArgs);
            }

            // The delete result is merged only after the follow-up work, which keys on
            // deleteResult and not on the shared result.
            businessResult.Merge(deleteResult);

            // Created on first use, and it accumulates ids across calls.
            if (_idsToReload == null)
            {
                _idsToReload = new HashSet<Guid>();
            }

            // Blocked ids are queued for reload, and then both usage kinds are stripped from the
            // result so they do not surface as save violations.
            _idsToReload.UnionWith(businessResult.GetViolationEntityIds(BusinessErrorKindsPV.EntityRef.UsingError, "Id"));
            if (canIgnoreViolations)
            {
                _idsToReload.UnionWith(businessResult.GetViolationEntityIds(BusinessErrorKindsPV.EntityRef.UsingWarning, "Id"));
            }

            businessResult.RemoveEntityViolations(BusinessErrorKindsPV.EntityRef.UsingError);
            businessResult.RemoveEntityViolations(BusinessErrorKindsPV.EntityRef.UsingWarning);

            // The metric is logged only when _stopwatch was started; setting it to null afterwards
            // ensures it is reported once.
            if (_stopwatch == null)
            {
                return;
            }

            _stopwatch.Stop();

            var traceParameters = new TraceMetricParameters();
            traceParameters.SetProperty("NombreParcellesSupprimees", idsForViolations.Count.ToString(CultureInfo.InvariantCulture));
            // The difference is the number of plots blocked by violations.
            traceParameters.SetProperty("NombreParcellesNePouvantPasEtreSupprimees", (deletedPlotIds.Count - idsForViolations.Count).ToString(CultureInfo.InvariantCulture));
            Trace.TrackMetric("Assolement_Supprimer_Parcelles", _stopwatch.Elapsed.TotalSeconds, traceParameters);
            _stopwatch = null;
        }

        /// <summary>
        /// Entities with an empty Id are excluded.
        /// </summary>
        private HashSet<Guid> GetDeletedPlotIds()
        {
            return new HashSet<Guid>(DeletedEntities.Where(item => item.Id != Guid.Empty).Select(item => item.Id));
        }

        /// <summary>
        /// With no argument, returns the support ids of every deleted entity with a non-empty Id.
        /// Otherwise it returns the support ids of the deleted entities that match the given ids.
        /// </summary>
        private List<Guid> GetDeletedSupportIds(IEnumerable<Guid> plotIds = null)
        {
            if (plotIds == null)
            {
                return DeletedEntities.Where(item => item.Id != Guid.Empty).Select(item => item.PlotDescription.SupportId).ToList();
            }

            return plotIds.SelectMany(id => DeletedEntities.Where(item => object.Equals(item.Id, id)).Select(item => item.PlotDescription.SupportId)).ToList();
        }

        /// <summary>
        /// Collects deep copies of the edited plots, leaving out added items and plots whose
        /// MainPlotId is being deleted. A modified undersown plot is also left out while
        /// IsNextUndersownPlotAdded is set, because GetAddedPlots takes it.
        /// </summary>
        private PlotCollection GetModifiedPlots(HashSet<Guid> deletedPlotIds)
        {
            PlotCollection plots = new PlotCollection();

            foreach (var item in CurrentItems)
            {
                if (!item.IsAdded && ((item.PlotCrop.PVPlotKind != PVPlotKinds.UnderSown) || !IsNextUndersownPlotAdded || !item.IsModified))
                {
                    if (!deletedPlotIds.Contains(item.PlotCrop.MainPlotId))
                    {
                        //On ne met pas dans la liste des modifiées les sous semés rajoutés (seront passé dans la liste des ajoutées de SaveUpdate)
                        //On ne prends pas non plus les parcelles principales possédant des parcelles sous semés qui ne vont pas être créées (seront passé dans la liste des supprimés de SaveUpdate).
                        Common.Parcels.Plot.Plot updatedPlot = null;
                        // A committed edit (Entity) is preferred over one still in progress
                        // (UpdatingEntity); plots in neither state are skipped.
                        if (item.IsModified)
                        {
                            updatedPlot = item.Entity;
                        }
                        else if (item.IsModifying)
                        {
                            updatedPlot = item.UpdatingEntity;
                        }

                        if (updatedPlot != null)
                        {
                            // The Plot.Actions property is excluded from the copy, so the saved
                            // plot carries no actions.
                            updatedPlot = CloneableManager.DeepCopy(updatedPlot, p => !(p.HostType == typeof(Common.Parcels.Plot.Plot) && p.PropertyName == "Actions"));
                            plots.Add(updatedPlot);
                        }
                    }
                }
            }

            return plots;
        }

        /// <summary>
        /// Collects added plots, plus a modified undersown plot while IsNextUndersownPlotAdded is
        /// set, leaving out any plot whose MainPlotId is being deleted.
        /// </summary>
        private PlotCollection GetAddedPlots(HashSet<Guid> deletedPlotIds)
        {
            PlotCollection plots = new PlotCollection();

            foreach (var item in CurrentItems)
            {
                if (!deletedPlotIds.Contains(item.PlotCrop.MainPlotId))
                {
                    if (item.IsAdded || (item.PlotCrop.PVPlotKind == PVPlotKinds.UnderSown && IsNextUndersownPlotAdded && item.IsModified))
                    {
                        plots.Add(item.UpdatingEntity);
                        if (item.PlotCrop.PVPlotKind == PVPlotKinds.UnderSown)
                        {
                            // Clearing the flag means at most one undersown plot that is not
                            // itself added is promoted per call. If this ran before
                            // GetModifiedPlots, that plot would be in both lists.
                            IsNextUndersownPlotAdded = false;
                        }
                    }
                }
            }

            return plots;
        }
    }
}
