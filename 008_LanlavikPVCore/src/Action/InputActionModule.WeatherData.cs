using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    ///     Pivot module for InputAction module
    /// </summary>
    public partial class InputActionModule : PVModule<global::Lanlavik.PV.Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        #region LookupBurryingDelayDataProvider

        /// <summary>
        ///     Check if the burrying delay has been removed.
        /// </summary>
        private bool IsBurryingDelayRemoved(Guid id) => this.LookupBurryingDelayDataProviderContextDescription.GetEntity(id) == null;


        #endregion

        #region LookupBurryingModeDataProvider

        /// <summary>
        ///     Check if the burrying mode has been removed.
        /// </summary>
        private bool IsBurryingModeRemoved(Guid id) => this.LookupBurryingModeDataProviderContextDescription.GetEntity(id) == null;


        #endregion

        #region LookupMotivationDataProvider

        /// <summary>
        ///     Check if the motivation has been removed.
        /// </summary>
        private bool IsMotivationRemoved(Guid id) => this.LookupMotivationDataProviderContextDescription.GetEntity(id) == null;


        #endregion

        #region LookupPlotSurfaceKindProvider

        /// <summary>
        ///     Check if the surface kind has been removed.
        /// </summary>
        private bool IsSurfaceKindRemoved(Guid id) => !this.LookupPlotSurfaceKindDataProviderContextDescription.ContainsPlotId(id);
        #endregion


        private bool IsDefaultOperation(LookupOperation item)
        {
            return item.Id == DefaultOperationId;
        }

        private bool IsDefaultOperationLookup(LookupOperation item)
        {
            return item.Id == DefaultOperationId;
        }

        void ActionHarvestsProperty_DeleteItems(object sender, DeleteItemsEventArgs<InputAction.ActionHarvestView> e)
        {
            // Ids of deleted harvest rows are collected in a set, so deleting the same one twice
            // keeps a single id.
            _oldHarvestIds.UnionWith(e.DeleteItems.Select(item => item.ProdFactId));
        }

        #region "Refresh des données fixes"

        public void RefreshSuppliesCoefficient(HashSet<Guid> supplyIds)
        {
            // Only runs when the current action has supplies. ActionStatusId must have a value,
            // because Value throws on null.
            if (this.CurrentItems.CurrentItem.ActionSupplies != null &&
                this.CurrentItems.CurrentItem.ActionSupplies.Any())
            {
                //on recharge les RulesName des supplydescription
                var supplyDataProvider = this.LookupSupplyDataProviderDescription;
                var supplyFilter = new LookupSupplyFilter
                {
                    IdsToLoad = supplyIds,
                    LoadingLevel = LoadingLevel.Entity,
                    DataKinds = DataKinds.Active,
                    SupplyCategories = SupplyCategories.Fertilizers,
                    // Harvest year is the current one
                    CurrentHarvestYearId = this.CurrentHarvestYear.Id,
                    // The list of farms is extracted from the plots
                    FarmIds = this.CurrentItems.CurrentItem.ActionPlots.Select(ap => ap.FarmId).Distinct().ToList(),
                    // We provide the type of action
                    ActionStatus = (global::Lanlavik.PV.Common.Action.ActionStatuses)this.CurrentItems.CurrentItem.ActionDescription.ActionStatusId.Value
                };
                var productsResult = supplyDataProvider.GetEntities(supplyFilter, out BusinessResult supplyOut);
                // Business errors from the lookup are checked before any returned supply is used.
                this.CheckBusinessResult(supplyOut);
                if (productsResult != null && productsResult.Any())
                {
                    // These are the ids of the active fertilisers found for this harvest year and
                    // for the farms of the plots.
                    var productRulesName = productsResult.Select(item => item.Id).ToList();
                    // Worksheet mode is always set. The methodology flag is added with bitwise OR,
                    // so both flags stay set.
                    ActionModes actionMode = ActionModes.WorkSheetOfDrawUp;
                    if (this.CurrentItems.CurrentItem.GetCurrentConfiguration() != ConfigurationType.Isaplus)
                    {
                        // The methodology calculation is requested only when a supply that can
                        // warn has at least one product fact with a good coefficient.
                        if (this.CurrentItems.CurrentItem.ActionSupplies.Where(item => item.CanWarnAboutCoefficientCalc)
                            .SelectMany(item => item.ActionSupportProdFacts)
                            .Where(item => item.HasGoodCoefficient()).Any())
                        {
                            actionMode |= ActionModes.SupplyMethodologyCalculation;
                        }
                    }

                    // When no fertiliser matches the filter, the coefficients are left as they
                    // were.
                    this.CurrentItems.CurrentItem.RefreshFertiCoefficients(actionMode, productRulesName, null, true);
                }
            }
        }


        #endregion

        #region Commandes fixes
        #region UpdateWeatherData

        /// <summary>
        ///     Appelle WS Meteus pour mettre à jour la météo de ces actions et les concaténe à la liste des actions actuelles.
        /// </summary>
        /// <param name="actionViewsToUpdate">Actions à mettre à jour</param>
        /// <param name="deepRefresh">= false, pour la tablette + date départ hier/aujourd'hui + météo null</param>
        internal BusinessResult UpdateWeatherData(List<InputAction.ActionView> actionViewsToUpdate, bool deepRefresh)
        {
            var meteoClient = this._meteoWebClient;
            var result = new BusinessResult();
            if (meteoClient == null || actionViewsToUpdate.IsNullOrEmpty())
            {
                return result;
            }
            MeteusSettings meteoSettings = SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.MeteusSettings;
           
            // on vide les dernières valeurs de météo dans tous les cas
            actionViewsToUpdate.ForEach(actionView => InitActionWeather(actionView));

            //On a besoin d'un coordonnées de centroid pour savoir où chercher les 
            //valeurs de météo, si le centroid n'a pas de valeur donc on doit sortir
            //et ne pas chercher de valeur de météo dans metoeus.
            if (!CanUpdateWeatherData(actionViewsToUpdate, meteoSettings, deepRefresh))
            {
                // Only a deep refresh reports the failure. A light refresh returns quietly, with
                // the weather values already cleared.
                if (deepRefresh)
                {
                    result.AddError(BusinessErrorKinds.Rule.RuleBase, "Core.Action.Message.UpdateMeteusWeatherError");
                }

                return result;
            }
            
            //Création de la liste qui sera envoyé au WS pour qu'il nous retourne la météo.
            Dictionary<Guid, List<Guid>> actionsPlots = new Dictionary<Guid, List<Guid>>();
            foreach (InputAction.ActionView action in actionViewsToUpdate)
            {
                if (action.Entity.ActionPlots != null)
                {
                    // Dictionary.Add throws if the same action appears twice in the list.
                    actionsPlots.Add(action.Id, action.Entity.ActionPlots.Select(plot => plot.PlotId).ToList());
                }
                else
                {
                    // An action without plots is still sent, with a null plot list.
                    actionsPlots.Add(action.Id, null);
                }
            }

            BusinessResult<Dictionary<Guid, Lanlavik.IC.Common.Point2d>> centroidActionsResult = this.InstanceOf<IInputActionService>().GetCentroidActions(actionsPlots);
            result.Merge(centroidActionsResult);
            if (!centroidActionsResult.Value.Any())
            {
                return result;
            }

            List<object> parameters = CreateWSMeteusParameters(centroidActionsResult.Value, actionViewsToUpdate);
            // Nothing is sent when no action has both a centroid and a starting date.
            if (!parameters.Any())
            {
                return result;
            }

            // The progress step is counted only for a deep refresh, and only when a wait service
            // is active.
            if (DefaultWaitService.Active && deepRefresh)
            {
                DefaultWaitService.ProgressOne();
            }

            BusinessResult<List<ActionWeather>> resultWeatherActions = meteoClient.GetWeatherData(parameters);
            // A light refresh drops the web service errors. The result then carries only errors
            // from the centroid call.
            if (deepRefresh)
            {
                result.Merge(resultWeatherActions);
            }

            if (resultWeatherActions.Value.IsNullOrEmpty())
            {
                return result;
            }

            foreach (var actionViewToUpdate in actionViewsToUpdate)
            {
                // Returned weather that matches no action is ignored. Actions with no returned
                // weather keep the cleared values.
                var weatherWS = resultWeatherActions.Value.Find(aw => aw.Id == actionViewToUpdate.ActionWeather.Id);
                if (weatherWS != null)
                {
                    // l'id de weather est envoyé au serveur.  le serveur retourne une entité weather sans relations. le lien vers l'action doit être reconstitué.  
                    if (actionViewToUpdate.IsAdded)
                    {
                        actionViewToUpdate.Entity.ActionWeather = weatherWS;
                    }

                    //on remet à jour les valeurs de l'objet serveur Meteus en local.
                    actionViewToUpdate.ActionWeather.SetValues(weatherWS, false);
                }
            }

            return result;
        }


        private static List<object> CreateWSMeteusParameters(Dictionary<Guid, Point2d> centroidActions, List<InputAction.ActionView> actionViews)
        {
            var parameters = new List<object>();

            DateTime actionDate; //reattribution systematique de la variable a chaque boucle
            foreach (InputAction.ActionView actionView in actionViews)
            {
                Point2d centroidAction;
                // Actions that got no centroid, for example because they have no plots, are
                // skipped.
                if (centroidActions.TryGetValue(actionView.Id, out centroidAction))
                {
                    //la date saisie par l'utilisateur peut étre à 00:00:00 si l'heure n'a pas été saisie
                    //ou à l'inverse une date à 21:00:00 si l'utilisateur a saisie une heure et vis et versa, comme ça nous somme toujours
                    //sure de monter 6h00 du matin du jour suivant et d'aller chercher les bonnes valeurs de météo
                    if (actionView.ActionDescription.StartingDate != null)
                    {
                        actionDate = actionView.ActionDescription.StartingDate.Value;
                        if (actionView.ActionDescription.StartTime != null)
                        {
                            // StartTime is a count of minutes after midnight that is added to the
                            // date. For example, 810 gives 13:30.
                            actionDate = actionDate.AddMinutes(actionView.ActionDescription.StartTime.Value);
                        }
                        else
                        {
                            // When no time was entered, the request uses 06:00, which is 360
                            // minutes after midnight.
                            actionDate = actionDate.AddMinutes(360.0d); // 6h00
                        }

                        // dans le sous référentiel actions, on doit passer les parametres à la méthode GetWeatherData
                        //   Les données météorologiques sont passées en paramètre
                        //   Le format de la date attendu est : 2013-10-23T13:20:00Z
                        parameters.Add(new
                        {
                            d = actionDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture),
                            lat = centroidAction.X.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            lon = centroidAction.Y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            mid = actionView.ActionWeather.Id.ToString()
                        });
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns true only when at least one action has plots, an email is set and the internet
        /// is reachable. A deep refresh needs nothing more. Otherwise the three remaining Any
        /// checks are evaluated separately, so each one may be met by a different action.
        /// </summary>
        internal static bool CanUpdateWeatherData(List<InputAction.ActionView> actionViewsToUpdate, MeteusSettings meteusSettings, bool deepRefresh)
        {
            // Météo donc Centroïde non calculés si aucune parcelle
            if (actionViewsToUpdate.Any(x => !x.ActionPlots.IsNullOrEmpty()))
            {
                // La météo nécessite l'envoi d'un email (et donc la définition d'un paramètre d'email) et d'un accès à internet
                if (!string.IsNullOrWhiteSpace(meteusSettings.Email) && InternetConnection.CheckInternetConnection(true))
                {
                    if (deepRefresh)
                    {
                        return true;
                    }

                    // Only NotStarted actions qualify. A missing status counts as 0.
                    if (actionViewsToUpdate.Any(x => x.ActionDescription.ActionStatusId.GetValueOrDefault() == (int)ActionStatuses.NotStarted))
                    {
                        // La météo vient d'être ajoutée si la date de départ est non nulle et inférieur à aujourd'hui
                        if (actionViewsToUpdate.Any(x => x.ActionDescription.StartingDate.IsLessThanOrEqualTo(DateTime.Today, DateComparisonType.Date)))
                        {
                            // Et s'il n'y pas de valeurs saisies
                            if (actionViewsToUpdate.Any(x => !x.ActionWeather.Hygrometry.HasValue
                                                             && !x.ActionWeather.Temperature.HasValue
                                                             && !x.ActionWeather.ThreeDaysPrecipitation.HasValue
                                                             && !x.ActionWeather.WeatherKindId.HasValue
                                                             && !x.ActionWeather.WindDirection.HasValue
                                                             && !x.ActionWeather.WindSpeed.HasValue))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion



        /// <summary>
        ///     Initializes/Prepares this EntityView for "tracker" mode (used on the Mobility App).
        /// </summary>
        /// <remarks>
        ///     Must be called <b>before</b> the data is loaded (and/or created).
        /// </remarks>
        public void InitTrackerView()
        {
            // The view mode is copied to APC so both run in tracker mode. This has to happen
            // before data is loaded.
            this.ViewMode = ActionViewMode.Tracker;
            this.APC.ViewMode = this.ViewMode;

            // Tablet state saving is disabled
            SaveFormatState = false;
        }
        #endregion

        #region Autres fonctions
        /// <summary>
        /// Nothing is refreshed when there is no current action or it has no supplies.
        /// </summary>
        private void RefreshActionSuppliesDoseAfterIntake()
        {
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ActionSupplies != null)
            {
                foreach (var actionSupplyView in this.CurrentItems.CurrentItem.ActionSupplies)
                {
                    actionSupplyView.RefreshDoseAfterIntake();
                }
            }
        }

        /// <summary>
        /// Nothing is refreshed when there is no current action or it has no plots.
        /// </summary>
        private void RefreshActionPlotCropLabel()
        {
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ActionPlots != null)
            {
                foreach (var actionPlotView in this.CurrentItems.CurrentItem.ActionPlots)
                {
                    actionPlotView.RefreshCropLabel();
                }
            }
        }

        #endregion

        #region Refresh variable

        #region Opérations

        #region Prix des opérations

        /// <summary>
        /// Holds the operation prices for one harvest year and farm group, keyed by id.
        /// </summary>
        private class ActionOperationPrices
        {
            public Guid HarvestYearId { get; set; }
            public Guid FarmGroupId { get; set; }
            public Dictionary<Guid, OperationPrice> Prices { get; set; }
        }
        #endregion

        #endregion


        #region Productivity

        private void UpdateActionIsBellatroPreco()
        {
            // Edit mode is opened only when it is not already open, so the flag is always set
            // inside an edit session.
            if (!this.CurrentItems.CurrentItem.ActionDescription.IsEditing)
            {
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
            }

            this.CurrentItems.CurrentItem.ActionDescription.ChangeIsBellatroPreco = true;
        }
        #endregion

        #region ViewCommand RefreshWorkedSurface

        /// <summary>
        ///     Gets the WorkedSurface refresh command button.
        /// </summary>
        /// <value>The WorkedSurface refresh command button.</value>
        public ViewCommand RefreshWorkedSurfaceCommand => this.GetValue(RefreshWorkedSurfaceCommandProperty);

        private static void RefreshWorkedSurfaceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            InputAction.ActionPlotView actionPlotView = e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem;
            // The prompt appears only when the plot has a buffer-zone workable surface. That
            // surface is shown converted to the action's surface unit with its symbol.
            if (actionPlotView.WorkableSurfaceZNTWarning != null && DialogBox.Warning(
                    ApplicationResources.Instance.GetString(
                        "Core.Action.InputActionForm.ConfirmRefreshWorkeSurface",
                        e.EntityView.CurrentItems.CurrentItem.GetConvertedSurface(actionPlotView.WorkableSurfaceZNTWarning.Value), e.EntityView.CurrentItems.CurrentItem.SurfaceUnit.Symbol),
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                actionPlotView.BeginEdit();
                // The worked surface takes the buffer-zone workable surface. The edit is committed
                // and then reopened, so the plot stays in edit mode afterwards.
                actionPlotView.WorkedSurface = actionPlotView.WorkableSurfaceZNTWarning;
                actionPlotView.EndEdit();
                actionPlotView.BeginEdit();
            }
        }

        #endregion /ViewCommand RefreshWorkedSurface

        #region ViewCommand RefreshWorkedSurfaceGlobal

        /// <summary>
        ///     Gets the WorkedSurfaceGlobal refresh command button.
        /// </summary>
        /// <value>The WorkedSurfaceGlobal refresh command button.</value>
        public ViewCommand RefreshWorkedSurfaceGlobalCommand => this.GetValue(RefreshWorkedSurfaceGlobalCommandProperty);


        private static void RefreshWorkedSurfaceGlobalCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ConfirmRefreshWorkeSurfaceGlobal"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Update the plot worked surface
                foreach (InputAction.ActionPlotView actionPlotView in e.EntityView.CurrentItems.CurrentItem.ActionPlots)
                {
                    // Only plots where the user has full access to the refresh are changed. Other
                    // plots keep their worked surface.
                    if (actionPlotView.WorkedSurfaceRefreshRightType == RightType.FullAccess)
                    {
                        actionPlotView.BeginEdit();
                        actionPlotView.WorkedSurface = actionPlotView.WorkableSurfaceZNTWarning;
                        actionPlotView.EndEdit();
                    }
                }
            }

            // The module is put back in edit mode whether the user confirmed or cancelled.
            e.EntityView.BeginEdit();
        }

        #endregion /ViewCommand RefreshWorkedSurfaceGlobal

        #region GlobalRefreshIhmRightType

        /// <summary>
        /// These dependencies make the binding re-read the property when any plot's refresh right
        /// or buffer-zone warning changes.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputAction.ActionView.ActionPlots) + "[AnyItems]." + nameof(InputAction.ActionPlotView.WorkedSurfaceRefreshRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputAction.ActionView.ActionPlots) + "[AnyItems]." + nameof(InputAction.ActionPlotView.HasZNTWarning))]
        public RightType WorkedSurfaceGlobalRefreshRightType
        {
            get
            {
                // Gives FullAccess as soon as one plot has it. With no plot, or no current action,
                // it gives None.
                var resultRightType = RightType.None;

                if (this.CurrentItems?.CurrentItem?.ActionPlots == null)
                {
                    return resultRightType;
                }

                foreach (var actionPlot in this.CurrentItems.CurrentItem.ActionPlots)
                {
                    if (actionPlot.WorkedSurfaceRefreshRightType == RightType.FullAccess)
                    {
                        resultRightType = RightType.FullAccess;
                    }
                }

                return resultRightType;
            }
        }

        #endregion
        #endregion
    }
}
