/*
 * Builds one new action from plots the user selected, and handles the action form's cancel,
 * status, agronomist, preview and validation events. AddActionFromPlot loads operations, plots and
 * units through one list manager, then reads them back from the providers' cache. It picks a
 * default operation, loads the matching plot surfaces, adds one ActionPlot per found plot and
 * initialises the operation's products. The handlers share module state: CurrentItems.CurrentItem,
 * DefaultOperationId, CanCurrentItemChange and _needToRefreshTotalRatioIfCancelEdit.
 * CancelEditInternal and ActionViewInstance_Validating both set CanCurrentItemChange, which
 * controls whether the user may move to another action.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Reporting;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Operation;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        #region Method(s)
        /// <summary>
        /// Permet d'ajouter une ou plusieurs interventions à partir de parcelles sélectionnées
        /// </summary>
        public void AddActionFromPlot(List<Guid> plotIds, OperationKinds operationKinds, SupportKinds supportKinds, DateTime? lastDate)
        {
            // Despite its name, this variable ends up holding the default operation's
            // SurfaceKindId, set further down. It stays Guid.Empty when no default operation is
            // kept.
            var operationId = Guid.Empty;
            // On vide le current 
            this._currentHarvestYear = new LookupHarvestYear();
            // On met la variable d'étape à "Ouverture depuis support"
            this._openFromSupport = true;
            // On sauvegarde les propriétés pour être utilisées ailleurs (ex InitOperationSelector())
            this._operationKinds = operationKinds;
            // A null lastDate is stored as is.
            this._lastInputActionDate = lastDate;

            // On récupère la liste des opérations
            LoadingListManager listManager = new LoadingListManager(this);
            // The support kind is always Plot, whatever supportKinds holds. The same filter object
            // is reused below to read the operations back from the cache, so both reads select the
            // same set.
            var operationFilter = new LookupOperationFilter()
                {
                    OperationKinds = operationKinds,
                    SupportKindId = (int)SupportKinds.Plot,
                    LoadingLevel = LoadingLevel.Business,
                    DataKinds = DataKinds.Business,
                    OperationInfoLevels = OperationInfoLevels.ProductIdAndName | OperationInfoLevels.OperationIdSurfaceKindAndName | OperationInfoLevels.CropIdAndName,
                };

            // The operation, plot and unit requests are gathered on one list manager and loaded
            // together by the single LoadEntities call below. The cache reads that follow depend
            // on that load.
            listManager.GetEntities(operationFilter);

            // On récupère les parcelles
            var plotFilter = new LookupPlotFilter
                {
                    IdsToLoad = plotIds.ToHashSet(),
                    LoadingLevel = LoadingLevel.Core,
                    PlotInfoLevels = Common.Parcels.Plot.PlotInfoLevels.FarmIdAndName,
                };

            listManager.GetEntities(plotFilter);
            listManager.GetEntities(new LookupUnitFilter() { LoadingLevel = LoadingLevel.Business });

            BusinessResult result;
            listManager.LoadEntities(this, out result);
            // Stops before anything is added when loading reported a violation.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }

            // On récupère les données en cache
            var lookupOperationsCached = this.LookupOperationDataProviderDescription.GetEntities(operationFilter, out result);
            // SI on est rendu ici c'est que l'on a toutes les données en cache, pas besoin de recevoir les données du Server
            if (lookupOperationsCached != null && lookupOperationsCached.Count() == 1)
            {
                // With exactly one matching operation, that operation becomes the default. With
                // two or more, any earlier DefaultOperationId is kept and checked next.
                this.DefaultOperationId = lookupOperationsCached.First().Id;
            }
            // Sinon on doit déjà vérifier si la valeur dans la variable est encore valide
            if (lookupOperationsCached == null || !this.DefaultOperationId.IsNullOrEmpty() && lookupOperationsCached.FirstOrDefault(item => item.Id == DefaultOperationId) == null)
            {
                // The condition reads as "cache is null" OR ("a default is set" AND "it is not
                // among the cached operations"). Example: cached operations A and B with a
                // remembered default C reset the default to empty, while a remembered default A is
                // kept.
                this.DefaultOperationId = Guid.Empty;
            }

            // Reuses plotFilter, so only the requested plot ids come back. This call overwrites
            // result, like every later "out result" call.
            var lookupPlots = this.LookupPlotDataProviderDescription.GetEntities(plotFilter, out result);

            // On ajoute une intervention
            this.CurrentItems.Add();

            // On ajoute les parcelles à l'intervention
            var plotSurfaceKindEntityKeys = new HashSet<EntityKey>();
            // The surfaces of all selected plots for the operation's surface kind are loaded in
            // one request here. The per-plot GetEntity lookup in the next loop then reads them by
            // key.
            if (!DefaultOperationId.IsNullOrEmpty())
            {

                // The lookup uses the same id that was just checked against the cached list, so
                // the entry is found.
                operationId = lookupOperationsCached.FirstOrDefault(item => item.Id == DefaultOperationId).SurfaceKindId;
                foreach (var plotId in plotIds)
                {
                    var lookupPlot = lookupPlots.FirstOrDefault(item => item.PlotId == plotId);
                    // The bit test passes whenever the Plot flag is present, e.g. Plot combined
                    // with another flag. Without the flag no keys are built, and the next loop
                    // adds no plots either.
                    if (lookupPlot != null && (supportKinds & SupportKinds.Plot) == SupportKinds.Plot)
                    {
                        plotSurfaceKindEntityKeys.Add(EntityKey.Create(new LookupPlotSurfaceKind() { Id = operationId, PlotId = lookupPlot.PlotId }));
                    }
                }
                if (plotSurfaceKindEntityKeys.Any())
                {
                    var lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter()
                    {
                        IdsToLoad = plotSurfaceKindEntityKeys,
                        LoadingLevel = LoadingLevel.Core,
                    };
                    // The managed properties of the filter are set from PlotSettings before the
                    // load. The fallback filter further down does the same.
                    PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter, PlotSettings);
                    this.InstanceFor(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(lookupPlotSurfaceKindFilter, out result);
                }
            }

            // One rule instance is shared by every plot, to set the default values of each new
            // ActionPlot.
            var actionRule = new ActionRule();
            foreach (var plotId in plotIds)
            {
                // Plots missing from the loaded lookup are skipped without an error, so the action
                // can end up with fewer plots than plotIds.
                if ((supportKinds & SupportKinds.Plot) == SupportKinds.Plot)
                {
                    var lookupPlot = lookupPlots.FirstOrDefault(item => item.PlotId == plotId);
                    if (lookupPlot != null)
                    {
                        //Cherche la surface pour l'opération sélectionnée
                        EntityKey surfaceKindEntityKey = null;
                        LookupPlotSurfaceKind completeLookupPlot = null;
                        Guid surfaceKindId = Guid.Empty;
                        // The SPE and ZNT ids stay null unless a surface kind below sets them.
                        Guid? surfaceSPEKindId = null;
                        Guid? surfaceZNTKindId = null;
                        bool needToCostumise = false;
                        if (operationId != Guid.Empty )
                        {
                            surfaceKindEntityKey = EntityKey.Create(new LookupPlotSurfaceKind() { Id = operationId, PlotId = lookupPlot.PlotId });
                            // The key combines surface kind and plot, matching the keys loaded in
                            // one batch above.
                            completeLookupPlot = LookupPlotSurfaceKindDataProviderContextDescription.GetEntity(surfaceKindEntityKey);
                            surfaceKindId = operationId;
                            // Both SPE and plain Plot surfaces count as the SPE surface of the
                            // action plot.
                            if (completeLookupPlot.SurfaceKind == SurfaceKinds.SPE || completeLookupPlot.SurfaceKind == SurfaceKinds.Plot)
                            {
                                surfaceSPEKindId = operationId;
                            }
                            if (completeLookupPlot.SurfaceKind == SurfaceKinds.ZNT)
                            {
                                surfaceZNTKindId = operationId;
                            }
                            // A zero surface for the operation's surface kind makes the code fall
                            // back to the plot's own surface. Any ZNT id set just above is kept.
                            if (completeLookupPlot.Surface == 0m)
                            {
                                needToCostumise = true;
                            }
                        }
                        //Sinon, prend la surface de la parcelle
                        if (operationId == Guid.Empty || needToCostumise)
                        {
                            // This is the fallback when there is no default operation, or when the
                            // operation's surface is zero. It loads the Plot surface kind of this
                            // one plot.
                            var lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter()
                            {
                                SurfaceKinds = SurfaceKinds.Plot,
                                PlotIds = new HashSet<Guid>() { lookupPlot.PlotId },
                                LoadingLevel = LoadingLevel.Business,
                            };
                            PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter, PlotSettings);
                            // Takes the first entry returned for this plot's Plot surface kind.
                            completeLookupPlot = this.InstanceFor(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(lookupPlotSurfaceKindFilter, out result).First();


                            // Key, surface kind and SPE id are all switched to the plot surface.
                            // WorkedSurface then takes that surface's area.
                            surfaceKindEntityKey = EntityKey.Create(new LookupPlotSurfaceKind() { Id = completeLookupPlot.Id, PlotId = lookupPlot.PlotId });
                            surfaceKindId = completeLookupPlot.Id;
                            surfaceSPEKindId = completeLookupPlot.Id;
                        }
                        // The description is put in edit and its FarmGroupId set on every loop
                        // pass. With several plots, the last plot added sets the farm group.
                        this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                        this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId = lookupPlot.FarmGroupId;

                        var actionPlot = new ActionPlot();
                        // Defaults are applied first and linked to the current action's id. The
                        // explicit assignments that follow then override them.
                        actionRule.InitializeActionPlotDefaultValues(actionPlot, this.CurrentItems.CurrentItem.Id);
                        actionPlot.SupportId = lookupPlot.SupportId;
                        actionPlot.PlotId = lookupPlot.PlotId;
                        actionPlot.FarmId = lookupPlot.FarmId;
                        actionPlot.SurfaceKindId = surfaceKindId;
                        actionPlot.PlotSurfaceId = surfaceKindEntityKey;
                        // The worked surface starts as the full area of the chosen surface: the
                        // operation's surface, or the plot's surface after the fallback.
                        actionPlot.WorkedSurface = completeLookupPlot.Surface;
                        actionPlot.SPEKindId = surfaceSPEKindId;
                        actionPlot.ZNTKindId = surfaceZNTKindId;
                        // On ajoute la parcelle sélectionnée
                        // Jira PATURNO-1621 : Utiliser AddEntity car sinon, le Surface dans LookupPlotSurfaceKind est changé lorsque l'on change le WorkSurface dans le ActionPlotView.
                        this.CurrentItems.CurrentItem.ActionPlots.AddEntity(actionPlot, ListViewAddState.Added);
                    }
                }
            }
            // Initialise les prodFact
            if (!DefaultOperationId.IsNullOrEmpty())
            {
                // Runs only when a default operation survived the checks above, so Value is
                // present. Any violation added to result is reported by the final check.
                this.InitOperationProdFacts(CurrentItems.CurrentItem, DefaultOperationId.Value, result);
            }
            // Passe le tiers de réalisation à l'exploitation si le PU ne détient pas le rôle sur toutes les interventions
            UpdateThirdFarmlaborIfHasNotRightOnAllActions();
            // Rafraichie les parcelles de l'intervention
            this.CurrentItems.CurrentItem.ActionPlots.Refresh();

            // Pour ne pas changer la manière de calculer les quantités, je fais un truc un peu bizarre
            var collection = new ActionCollection();
            collection.Add(this.CurrentItems.CurrentItem.Entity);
            // Je sélectionne la première parcelle
            this.CurrentItems.CurrentItem.ActionPlots.MoveCurrentToFirst();

            // Called once the plots are in place and the first one is selected.
            this.CompleteRealized.CompleteCurrentAddingAction();

            // result holds only what the latest cache read and InitOperationProdFacts left in it,
            // because each "out result" call replaces it.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Raises a change notification for DescriptionRightType, so anything bound to it reads it
        /// again.
        /// </summary>
        internal void RaiseDescriptionProperty()
        {
            RaisePropertyChanged(nameof(DescriptionRightType));
        }

        /// <summary>
        /// Sets IsCurrentItem to 1 on the current action and to 0 on any other action that still
        /// had 1. Actions already at 0 are not written. With no current item, every flag is left
        /// unchanged.
        /// </summary>
        public void ActivateTimeLineCurrentItem()
        {
            if (CurrentItems.CurrentItem != null)
            {
                foreach (var entity in CurrentItems)
                {
                    if (entity == CurrentItems.CurrentItem)
                    {
                        entity.IsCurrentItem = 1;
                    }
                    else if (entity.IsCurrentItem == 1)
                    {
                        entity.IsCurrentItem = 0;
                    }
                }
            }
        }

        /// <summary>
        /// After the base cancel, the user may again move to another action. The timeline, supply
        /// ratio, caution flags and costs are then brought back in line with the restored values.
        /// </summary>
        protected override void CancelEditInternal()
        {
            base.CancelEditInternal();
            CanCurrentItemChange = true;
            if (CurrentItems.CurrentItem != null)
            {
                // Queued at Loaded priority, so it runs after the cancel's pending UI work. The
                // current item is checked again inside because it may have changed by then.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                  new System.Action(() =>
                  {
                        if (CurrentItems.CurrentItem != null)
                        {
                            // Recentres the timeline only when the start date lies outside the
                            // visible range. A null StartDate makes both comparisons false, so
                            // nothing moves.
                            if (CurrentItems.CurrentItem.StartDate < this.TimeLineStartDate || CurrentItems.CurrentItem.StartDate > this.TimeLineEndDate)
                            {
                                TimeLineCentralDate = CurrentItems.CurrentItem.StartDate.Value;
                            }
                        }
                  }),
                  DispatcherPriority.Loaded,
                  null);
                // The ratio refresh happens only when a supply is selected and the flag was raised
                // before the cancel. The flag is cleared afterwards, so it runs at most once per
                // raise.
                if (CurrentItems.CurrentItem?.ActionSupplies?.CurrentItem != null && _needToRefreshTotalRatioIfCancelEdit)
                {
                    // Assigning the same value normally raises no notification. Allowing it for
                    // the duration of the assignment forces listeners to recompute, and the
                    // setting is turned back off right after.
                    ActionSupplyView.TotalActionRatioProperty.ChangeNotificationOnSameValueIsSupported = true;
                    CurrentItems.CurrentItem.ActionSupplies.CurrentItem.TotalActionRatio = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.TotalActionRatio;
                    ActionSupplyView.TotalActionRatioProperty.ChangeNotificationOnSameValueIsSupported = false;
                    _needToRefreshTotalRatioIfCancelEdit = false;
                }
                RefreshSuppliesHasCaution(CurrentItems.CurrentItem);
            }
            OnNeedActionCostsRefreshed();
            // The completion helper is cancelled last, after costs have been refreshed, whether or
            // not a current item exists.
            CompleteRealized.Cancel();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// When a supply view is initialised, its current total quantity is recorded as the initial
        /// quantity. The cancel trigger is excluded.
        /// </summary>
        private void ActionProdFactViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ActionSupply, ActionSupplyView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Cancel)
            {
                return;
            }
            e.EntityView.InitialSupplyQuantity = e.EntityView.TotalActionQuantity;
        }

        /// <summary>
        /// The inner branches run only when the stored status is Abandon. Setting Abandon cancels
        /// the edit. Leaving Abandon rebuilds the products and dose coefficients from the
        /// operation. The refreshes at the end run on every status change.
        /// </summary>
        private void ActionStatusIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, int?> e)
        {
            // Annulation par Abandon 
            if (e.EntityView.Entity.ActionStatusId == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Abandon), CultureInfo.InvariantCulture))
            {
                ActionView actionView;
                // Si c'est une annulation
                if (e.CurrentValue == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Abandon), CultureInfo.InvariantCulture))
                {
                    // Calls the base class CancelEdit rather than the one in this class.
                    base.CancelEdit();
                }
                // Si on revient en arrière sur l'annulation
                else if (e.OldValue == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Abandon), CultureInfo.InvariantCulture))
                {
                    // The description is put in edit before IsVisible is cleared and the
                    // operation's products are copied back in.
                    e.EntityView.BeginEdit();
                    // Permet de remettre des produits / quantité à copier des infos de l'opération 
                    e.EntityView.IsVisible = 0;
                    var result = new BusinessResult();
                    this.InitOperationProdFacts(e.EntityView.GetActionView(), e.EntityView.OperationId, result);
                    if (result.HasViolations())
                    {
                        ThrowBusinessResult(result);
                    }
                    // Recalcule les coeffs de dose ISAFIT
                    actionView = e.EntityView.GetActionView();
                    if (actionView != null && actionView.ActionSupplies != null)
                    {
                        // Coefficients are recomputed from the product ids of all the action's
                        // supplies. Nothing is recomputed when the action view or its supplies are
                        // null.
                        actionView.RefreshFertiCoefficients(ActionModes.FromProdFact, actionView.ActionSupplies.Select(item => item.ProdFactId).ToList(), null, false);
                    }
                    UpdateActionsIntakes(this);
                }
            }

            // These refreshes run for every status change, not only for changes into or out of
            // Abandon.
            RefreshActionSuppliesDoseAfterIntake();
            RefreshActionPlotCropLabel();
            OnNeedActionCostsRefreshed();
            // Si on a des parcelles dans le nouveau domaine, c'est qu'il faudra les mettre à jour dans Mileos#
            AddPlotIdsToMileosUIHelper(new List<ActionView>() { e.EntityView.GetActionView() });
        }

        /// <summary>
        /// Any change of agronomist clears the agronomic justification. The clearing applies to the
        /// current action, not to the view that raised the event.
        /// </summary>
        private void AgronomistThirdIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid?> e)
        {
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionDescription != null)
            {
                CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                CurrentItems.CurrentItem.ActionDescription.AgronomicJustification = "";
            }
        }

        /// <summary>
        /// Missing data is loaded before the edit starts.
        /// </summary>
        private void ActionViewInstance_PreviewEdit(object sender, EntityInstancePropertyBaseEventArgs<Common.Action.Action, ActionView> e)
        {
            // Garder l'ancienne façon de faire pour être sûr de charger les données
            this.LoadMissingData(e.EntityView);
        }

        /// <summary>
        /// Does nothing while the timeline is refreshing. In that case no check runs, no stamp is
        /// written and CanCurrentItemChange keeps its value.
        /// </summary>
        private void ActionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Action.Action, ActionView> e)
        {
            var checkEndingDateInput = true;
            if (!this.IsTimeLineRefreshing)
            {
                var result = new BusinessResult();
                // Editing a record marked as an BELLATRO recommendation asks for confirmation. Yes
                // removes the mark and validation goes on. No cancels the whole edit and returns
                // before any check or stamp.
                if (e.EntityView.ActionDescription.IsBellatroPreco == 1 && e.EntityView.ActionDescription.ChangeIsBellatroPreco && e.EntityView.IsModifying)
                {
                    if (Lanlavik.Windows.DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ConfirmIsBellatroPreco"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.EntityView.ActionDescription.IsBellatroPreco = 0;
                    }
                    else
                    {
                        e.EntityView.ActionDescription.ChangeIsBellatroPreco = false;
                        e.EntityView.CancelEdit();
                        return;
                    }
                }

                // Missing data is loaded before any check, so the rules see the complete entity.
                this.LoadMissingData(e.EntityView);
                checkEndingDateInput = this.ActionSettings.ActionDomainSettings.EndingDateInput;
                // The size check runs only when CheckSize is on. A failure adds one "too big"
                // error per action plot, each attached to that plot's PlotId.
                if (CheckSize && !ActionRule.CheckSize(e.EntityView.UpdatingEntity, ActionSettings.ActionDomainSettings))
                {
                    foreach (var item in e.EntityView.UpdatingEntity.ActionPlots)
                    {
                        result.AddError(() => item.PlotId, BusinessErrorKinds.FieldRef.FieldRefBase, "Core.Action.Message.TooBig");
                    }
                }
                new ActionRule().CheckAction(e.EntityView.UpdatingEntity, checkEndingDateInput, result);
                // The start-date consistency check runs only when the general action checks
                // passed. It writes straight into the event's result.
                if (result.IsSuccess)
                {
                    this.CheckStartingDateConsistency(e.EntityView, e.BusinessResult);
                }

                // The action times are checked in a separate result and then merged, so this check
                // runs whether or not earlier checks failed.
                var businessActionTimes = new BusinessResult();
                ActionRule.CheckActionTimes(e.EntityView.UpdatingEntity, businessActionTimes);
                result.Merge(businessActionTimes);

                if (result.HasViolations())
                {
                    e.BusinessResult.Merge(result);
                }
                // The modification stamp is written even when violations were found above. It
                // records the origin, the current UTC time and the user.
                e.EntityView.ActionDescription.BeginEdit();
                e.EntityView.ActionDescription.LastUserModificationOrigin = ActionOrigins.Pocket;
                e.EntityView.ActionDescription.LastUserModificationUTCDate = DateTime.UtcNow;
                // A user id that is not a valid GUID gives a null LastUserModificationUserId.
                if (Guid.TryParse(ClientContext.Current.UserId, out Guid lastUserModificationTripsUserId))
                {
                    e.EntityView.ActionDescription.LastUserModificationUserId = lastUserModificationTripsUserId;
                }
                else
                {
                    e.EntityView.ActionDescription.LastUserModificationUserId = null;
                }

                // The user may move to another action only when the event's result holds no
                // violation at this point.
                this.CanCurrentItemChange = !e.BusinessResult.HasViolations();
            }
        }
        #endregion

    }
}
