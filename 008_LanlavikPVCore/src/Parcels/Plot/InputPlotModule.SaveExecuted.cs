using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.Query;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de saisie des parcelles.
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Sur initialisation de la liste des cultures destination
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropDestinationFilter> e)
        {
            ////on recupere l'id de l'espece pour filtrer la liste de crop destination
            if (CurrentPlots.CurrentItem != null && (CurrentPlots.CurrentItem as PlotView).PlotCrop != null && !GuidHelper.IsNullOrEmpty((CurrentPlots.CurrentItem as PlotView).PlotCrop.CropId))
            {
                // The species filter is 0 when there is no current crop or when the crop is not
                // found in the lookup.
                var lookupCrop = LookupCropDataProvider.GetEntity((CurrentPlots.CurrentItem as PlotView).PlotCrop.CropId.Value);
                if (lookupCrop != null)
                    e.Params.BotanicalSpeciesId = lookupCrop.BotanicalSpeciesId;
                else
                    e.Params.BotanicalSpeciesId = 0;
            }
            else
                e.Params.BotanicalSpeciesId = 0;

            // A typed filter loads by code and returns early, so the editing selection below is
            // not applied.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Code;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                return;
            }

            // Only on editing is the current destination preselected.
            if (e.CurrentTrigger == InitializeTrigger.OnEditing)
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
                if ((CurrentPlots.CurrentItem as PlotView).PlotCrop.CropDestinationId.HasValue)
                    e.Params.SelectedKeys = new HashSet<int>
                                            {
                                                (CurrentPlots.CurrentItem as PlotView).PlotCrop.CropDestinationId.Value
                                            };
            }
        }

        /// <summary>
        /// Sur initialisation de la liste des cultures destination
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupResiduesFilter> e)
        {
            // Without a current plot, nothing is preselected.
            if (CurrentPlots?.CurrentItem == null)
                return;

            var currentPlot = (PlotView)CurrentPlots.CurrentItem;
            if (currentPlot.PlotCrop != null)
            {
                if (currentPlot.PlotCrop.ResiduesId.HasValue)
                    e.Params.SelectedKeys = new HashSet<int>
                                            {
                                                (CurrentPlots.CurrentItem as PlotView).PlotCrop.ResiduesId.Value
                                            };
            }
        }

        /// <summary>
        /// Sur initialisation de l'exploitation
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // A typed filter loads by code; otherwise the default loading level is used.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Code;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
            }

            // The farms shown are limited to those of the default filter. An empty farm list gives
            // an empty id set.
            if (PlotFilter != null && PlotFilter.DefaultFilterSettings != null && PlotFilter.DefaultFilterSettings.FarmIds.Any())
                e.Params.IdsToLoad = new HashSet<Guid>(PlotFilter.DefaultFilterSettings.FarmIds);
            else if (PlotFilter?.DefaultFilterSettings != null)
                e.Params.IdsToLoad = new HashSet<Guid>();
        }

        /// <summary>
        /// Sur initialisation de la liste des types de parcelle.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPVPlotKindFilter> e)
        {
            var pvPlotKinds = PVPlotKinds.Parcel;

            // Diagnostic zone is offered only when at least one plot in the collection already is
            // one. The result is then Parcel | DiagnosticZone.
            if (CurrentPlots.Cast<PlotView>().Where(plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.DiagnosticZone).ToList().Any())
                pvPlotKinds |= PVPlotKinds.DiagnosticZone;

            e.Params.PVPlotKinds = pvPlotKinds;
        }

        /// <summary>
        /// Sur initialisation de la liste LookupOADFertilizing
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOADFertilizingFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Code;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
            }
        }

        /// <summary>
        /// Raised on LookupPhito initialization.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void LookupOADPhyto_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOADPhytoFilter> e)
        {
            // Without a current plot description, the lookup parameters are left untouched.
            PlotDescriptionView oadPhytoDescriptionView = CurrentItems.CurrentItem?.PlotDescription;
            if (oadPhytoDescriptionView == null)
                return;

            e.Params.FarmId = oadPhytoDescriptionView.FarmId;

            // For an external organisme, only the listed kinds are loaded. Kind 5 is added only
            // with the Mileos right.
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
            {
                e.Params.IdsToLoad = new HashSet<int> { 2, 3 /*ephy non prete supprimé depuis 8.3 2015-06 et EPHY engrais*/};

                if (InputPlotSettingsModule.HasOADMileosRightType)
                {
                    e.Params.IdsToLoad.Add(5 /*2015-08-24 ephy prête seulement si droit Mileos*/);
                }
            }

            // Selection is an empty set rather than null when the plot has no OAD phyto kinds.
            if (oadPhytoDescriptionView.OADPhytoKindIds != null)
                e.Params.SelectedKeys = new HashSet<int>(oadPhytoDescriptionView.OADPhytoKindIds);
            else
                e.Params.SelectedKeys = new HashSet<int>();
        }

        /// <summary>
        /// Sur initialisation de la liste de spécification.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void LookupSpecification_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            // Only visible specifications of the current plot's farm are listed.
            e.Params.IsOnlyVisible = true;
            e.Params.FarmIds = new List<Guid>
                               {
                                   CurrentItems.CurrentItem.PlotDescription.FarmId
                               };
            e.Params.PlotId = CurrentItems.CurrentItem.PlotId;

            // In order to load applied specifications in lookup, the selected farmgroup ids are passed from the screen
            e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds;

            // All specifications already on the plot are passed, not only the selected one.
            e.Params.AffectedIds = new List<Guid>(CurrentItems.CurrentItem.PlotSpecifications.Select(item => item.SpecificationId));
            if (CurrentItems.CurrentItem.PlotSpecifications.CurrentItem != null)
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.PlotSpecifications.CurrentItem.SpecificationId };

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Code;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
            }
        }

        /// <summary>
        /// Raised on Normcrop list initialization.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupNormCropFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Code;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.OnEditing)
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
            }
        }

        /// <summary>
        /// Avant l'exécution d'une commande.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Contient l'origine de l'événement, le déclencheur de l'événement, les paramètres de filtre, etc...</param>
        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.AppendCommand))
            {
                // Append defaults the kind to Parcel only when no kind was chosen beforehand, so a
                // preselected kind is kept.
                if (PVPlotKindToAdd == PVPlotKinds.None)
                    PVPlotKindToAdd = PVPlotKinds.Parcel;
            }
            if (e.Command.Equals(UIModuleManager.CancelCommand))
            {
                // Cancel resets the kind so the next append starts from the default.
                PVPlotKindToAdd = PVPlotKinds.None;
            }
        }

        /// <summary>
        /// Raised on can excute a command.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Arguments de l'événement.</param>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Deleting actions requires the creation right "99".
            if (e.Command.Equals(UIModuleManager.DeleteCommand) &&
                e.Parameter is ListView<ActionView> &&
                !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                e.CanExecute = false;

            // Append is always enabled here, overriding whatever earlier handlers decided.
            if (e.Command.Equals(UIModuleManager.AppendCommand))
                e.CanExecute = true;
        }

        /// <summary>
        /// Gestionnaire de Save.
        /// </summary>
        /// <param name="sender">Source de l'événement</param>
        /// <param name="e">Arguments de l'événement.</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Started before the cut preparation and the change detection, so the measured time
            // covers the whole save and not just the database calls.
            _stopwatch = Stopwatch.StartNew();

            BusinessResult businessResult = new BusinessResult();

            // ! Important: - cette variable permet de faciliter la détection d'une ajout d'ilot(ie Undersown à true) depuis la vue à la sauvegarde.
            // - A la suite la parcelle habituellement redress(ie IsNextUndersownPlotAdded à false) pointe sur la nouvelle parcelle ajoutée en mémoire depuis la vue s'il y a bientot une création.
            // - Avec la variable locale on sauvegarde cette information avant de traiter le résultat de sauvegarde (Save).
            bool isNextUndersownPlotAdded = IsNextUndersownPlotAdded;

            // Runs before the deleted, modified and added sets are computed, so those sets already
            // reflect the cut.
            if (IsCutting)
                BeforeSaveCut();

            AffectSecondaryPlotCadastral(null);

            // Deleted ids are computed first because the modified and added sets are built with
            // them excluded.
            HashSet<Guid> deletedPlots = GetDeletedPlotIds();
            PlotCollection modifiedPlots = GetModifiedPlots(deletedPlots);
            PlotCollection addedPlots = GetAddedPlots(deletedPlots);

            // Extra plots touched outside the edited rows are saved with the modified ones.
            if (_additionalModifiedPlots.Any())
                modifiedPlots.AddRange(_additionalModifiedPlots.Values);

            // Float characteristics are normalised before any save path runs, whichever path is
            // taken.
            ManageNumericDataCharacteristics(modifiedPlots.Concat(addedPlots));

            bool needSaveChanges = false;
            // The save paths exclude each other: merge wins over cut, cut over move, and only the
            // plain-edit path runs SaveDelete. needSaveChanges is true only on that path and is
            // used just for the trace.
            if (IsMerging)
            {
                _changesToApplyAfterSave.AddRange(this.SaveMerge(businessResult, addedPlots, modifiedPlots, deletedPlots));
            }
            else if (IsCutting)
            {
                _changesToApplyAfterSave.AddRange(this.SaveCut(businessResult, addedPlots, modifiedPlots, deletedPlots));
            }
            else if (MoveTool != null)
            {
                SaveMove(businessResult);
            }
            else
            {
                needSaveChanges = true;
                _changesToApplyAfterSave.AddRange(this.SaveUpdates(businessResult, addedPlots, modifiedPlots));
                SaveDelete(businessResult, deletedPlots);
            }

            // Cleared on success and on failure alike. Its plots were already merged into
            // modifiedPlots above and must not be saved again next time.
            _additionalModifiedPlots.Clear();

            if (businessResult.IsSuccess)
            {
                AfterSaveSuccess();

                // On success the notifications and map refresh happen before the result is raised.
                // On failure the result is raised before the error position is restored.
                ThrowBusinessResult(businessResult);

                if (_mileosUIHelper != null)
                    _mileosUIHelper.AddPlotIds(addedPlots.Union(modifiedPlots).Select(p => p.Id), CurrentHarvestYear);

                // The Mileos diagnosis and data send run only when this screen is hosted by a
                // different kind of module, not by another InputPlotModule.
                if (ParentModule != null && !(ParentModule is InputPlotModule))
                {
                    LaunchMileosDiagnosisAndSendDatas();
                }
            }
            else
            {
                ThrowBusinessResult(businessResult);

                // Restores the flag captured before any save step ran, because the save may have
                // pointed it at a plot added in memory and a failed save has to leave the screen
                // as it was.
                AfterSaveFailure(businessResult, isNextUndersownPlotAdded);
            }

            e.Success = businessResult.IsSuccess;

            _savePlotsTep = new TraceMetricParameters();
            _savePlotsTep.SetProperty("SauvegardeReussie", e.Success.ToString());
            _savePlotsTep.SetProperty("Regroupement", IsMerging.ToString());
            _savePlotsTep.SetProperty("Decoupe", IsCutting.ToString());
            _savePlotsTep.SetProperty("DeplacementDeGeometrie", (MoveTool != null).ToString());
            _savePlotsTep.SetProperty("SaisieClassique", needSaveChanges.ToString());
            _savePlotsTep.SetProperty("NombreParcellesAjoutees", addedPlots.Count.ToString());
            _savePlotsTep.SetProperty("NombreParcellesModifiees", modifiedPlots.Count.ToString());
            _savePlotsTep.SetProperty("NombreParcellesSupprimees", deletedPlots.Count.ToString());

            // The metric is sent here only on failure. On success the stopwatch and _savePlotsTep
            // are left set, so they are still non-null after this handler returns.
            if (!e.Success && _stopwatch != null)
            {
                _stopwatch.Stop();
                Lanlavik.Diagnostics.Trace.TrackMetric("Assolement_Enregistrer_Parcelle", _stopwatch.Elapsed.TotalSeconds, _savePlotsTep);
                _savePlotsTep = null;
                _stopwatch = null;
            }
        }

        /// <summary>
        /// Manages the numeric data characteristics.
        /// </summary>
        /// <param name="plots">The plots.</param>
        private static void ManageNumericDataCharacteristics(IEnumerable<Common.Parcels.Plot.Plot> plots)
        {
            foreach (var plot in plots.Where(item => EnumerableHelper.IsNotNullOrEmpty(item.DataCharacteristics)))
                foreach (var characteristic in plot.DataCharacteristics.Where(item => item.Kind == CharacteristicKind.Float && item.Value != null))
                {
                    // The value goes through a string and is parsed with the current culture. In a
                    // French culture, "12,5" becomes 12.5m. Empty strings are left as they are.
                    string value = characteristic.Value.ToString();
                    if (!EnumerableHelper.IsNullOrEmpty(value))
                        characteristic.Value = Decimal.Parse(value, System.Globalization.CultureInfo.CurrentCulture);
                }
        }

        /// <summary>
        /// Afters save failure.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <param name="isNextUndersownPlotAdded">
        ///     <para data-lang="en">
        ///         true if the is next undersown plot added
        ///     </para>
        ///     <para data-lang="fr">
        ///         true si l'est ensuite undersown plot added
        ///     </para>
        /// </param>
        private void AfterSaveFailure(BusinessResult businessResult, bool isNextUndersownPlotAdded)
        {
            SetPositionOnError(businessResult);
            IsNextUndersownPlotAdded = isNextUndersownPlotAdded;

            if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
            {
                foreach (var entityRef in businessResult.EntitiesRef)
                {
                    if (_idsToReload == null)
                        _idsToReload = new HashSet<Guid>();

                    // The entity key "Id" is cast to Guid, so a reference with a non-Guid id
                    // throws here. The ids are kept so those plots can be reloaded.
                    _idsToReload.Add((Guid)entityRef.IdEntity["Id"]);

                    // The using violations are cleared so they do not block the next save once the
                    // plots are reloaded.
                    entityRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Clear();
                }
            }

            // Puts the items back in edit mode so the user can correct the input and save again.
            CurrentItems.BeginEdit();
        }

        /// <summary>
        /// Après une sauvegarde réussie : notifie les modifications, rafraîchit la carte et la légende, et relance les diagnostics.
        /// </summary>
        private void AfterSaveSuccess()
        {
            var notifierArgs = new PlotDataChangedNotifierEventArgs(new List<Common.Parcels.Plot.Plot>(),
                                                                    new List<Common.Parcels.Plot.Plot>(),
                                                                    new List<Common.Parcels.Plot.Plot>());

            // The notification carries the added, updated and deleted plots as separate lists,
            // each copied from the entity sets at this point.
            notifierArgs.Added.AddRange(AddedEntities);
            notifierArgs.Updated.AddRange(ModifiedEntities);
            notifierArgs.Deleted.AddRange(DeletedEntities);

            this.InstanceFor<UINotifier<PlotDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.PlotDataNotifierChangedDescription)
                .Notify(notifierArgs);

            RefreshMapAfterSave();

            RefreshLegend();

            // The spray-passes diagnosis is rerun whatever the display right. The other diagnoses
            // below rerun only when the diagnosis column is displayed.
            if (CurrentDiagnosis == DiagnosisKind.SprayNumberOfPasses)
                RunDiagnosis(DiagnosisContext.UICore, DiagnosisKind.SprayNumberOfPasses);
            if (this.DisplayDiagnosisColumn == RightType.Display)
            {
                if ((CurrentDiagnosis == DiagnosisKind.Visibility) || (CurrentDiagnosis == DiagnosisKind.RainProof_Possibility))
                    RunDiagnosis(DiagnosisContext.UICore, CurrentDiagnosis);

                if (CurrentDiagnosisCategory == DiagnosisCategory.OADPhyto)
                {
                    var oadPhytoValidatingModule = InstanceFor<InputOADPhytoValidatingModule>(InputOADPhytoValidatingModule.Description);
                    // The OTGU kind always uses the folder-done diagnosis. Other kinds take the
                    // diagnosis kind from the validating module.
                    var oadDiagKind = ((oadPhytoValidatingModule.OADPhytoKind == OADPhytoKind.OTGU) ? DiagnosisKind.OTGU_FolderDiagnosisDone : oadPhytoValidatingModule.DiagnosisKind());

                    // The plot set must be filled before RunDiagnosis, which runs on the OAD plots
                    // of the validating module's farm.
                    _oadDiagPlots = GetOADPhytoPlots(oadPhytoValidatingModule.OADPhytoKind, oadPhytoValidatingModule.CurrentItem.FarmId);

                    RunDiagnosis(DiagnosisContext.UICore, oadDiagKind);
                }
            }

            RefreshGroupedPlotOverrideRightType();
            ActionGenerationOverrideRightType = EvalActionGenerationOverrideRightType();

            // Null-safe: when there is no current item, null is passed on.
            SaveLastMainPlot(this.CurrentItems?.CurrentItem?.Entity);
        }

        /// <summary>
        /// Refreshes the map after save.
        /// </summary>
        private void RefreshMapAfterSave()
        {
            // Without a map engine there is nothing to refresh.
            if (MapEngine == null)
                return;

            //souvent seules les données du ctrl plot (renumériquation, ...), changent avec la sauvegarde,
            //le précédent rafraichissement ne fait que affecter les données du plot à l'objet,( cf créa objet...)
            //pour mettre à jour graphiquement légende (reAutoStyle) et etiquettes on est obligé de tout rafraichir
            //même l'objet graphique alors que rien n'a changé... (perf): mais ce n'est pas le bon endroit,
            //la légende doit être testée selon drag ctrl plot !!!!!

            // mettre dans la même liste les ids des objets src, destination des P et U crop car les 3 manipulations s'appllicquent aux mêmes objets graphiques
            // rappel: key = P = plotCrop (maintenant aussi U)

            var updatedPlotsWithMapObject = new List<Guid>();
            // Plots whose map object id is Guid.Empty have no graphical object and are skipped.
            updatedPlotsWithMapObject.AddRange(AddedEntities.Where(plot => plot.MapObjectId != Guid.Empty).Select(plot => plot.MapObjectId));

            // Ajout aspect pour rafrechissement aspect...
            if (ModifiedEntities.Count != 0)
            {
                //le ctrl plot a une durée 1 an (= durée de la collection affectée en mémoire àla modif), la mise à jour visuelle labels (ainsi que aspects dans le cas G)
                //clique souris = MainPlotId, qui ne change pas, on prend donc toutes les parcelles mises à jour en mémoire
                //pour être certain de mettre à jour TOUTES les parcelles graphiques concernées, celles modifées en mémoire
                //ET les autres lignes graphiques de la même parcelle enregistrée en BD, mais non modifiées en mémoire,
                //pour cela on boucle sur currentItems en testant la colonne maintPlot
                //méthode appliquée pour catalogue GandP ...

                var updatedMainPlots = new HashSet<Guid>(ModifiedEntities.Select(item => item.PlotCrop.MainPlotId));
                // Takes every row sharing a modified main plot id, including rows not modified in
                // memory, so the labels of every graphical line of that plot are refreshed.
                updatedPlotsWithMapObject.AddRange(
                    CurrentItems.Where(item => item.MapObjectId != Guid.Empty && updatedMainPlots.Contains(item.PlotCrop.MainPlotId))
                           .Select(item => item.MapObjectId));

                // Removes the ids added twice, once from the added plots and again from the rows
                // of a shared main plot.
                updatedPlotsWithMapObject = updatedPlotsWithMapObject.Distinct().ToList();
            }

            // Aspects are refreshed only for the added and modified plots themselves, not for the
            // other rows of the same main plot.
            var updatedPlotsWithMapObjectAspect = new List<Guid>();
            updatedPlotsWithMapObjectAspect.AddRange(AddedEntities.Where(plot => plot.MapObjectId != Guid.Empty).Select(plot => plot.MapObjectId));
            updatedPlotsWithMapObjectAspect.AddRange(ModifiedEntities.Where(plot => plot.MapObjectId != Guid.Empty).Select(plot => plot.MapObjectId));

            RefreshMapAspects(updatedPlotsWithMapObjectAspect);
            RefreshLabels(updatedPlotsWithMapObject);
        }

        /// <summary>
        /// Gets or sets the Spotifarm sender.
        /// </summary>
        public SpotifarmSender SpotifarmSender { get; set; }
    }
}
