/*
 * Part of a generic base module for lists of map entities. It declares static command descriptors
 * whose static handlers reach the module instance through their event arguments, and it covers the
 * map locate steps, moving objects and labels, opening the search sidebar, the selected tab, group
 * totals, and a lazily created business filter and service provider. Locating runs in two steps:
 * LaunchLocalize puts the map into selection mode, and Localize(key) resolves the chosen object
 * and turns on the locate tool. The search buttons depend on how many of four function rights are
 * granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Data.Totalization;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Common;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.IC.Core;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.PV.Core.Map.SideBar;
using Lanlavik.PV.Core.Map.SideBar.Localize;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Map;
using Lanlavik.IC.Core.UI;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.UIEntityForm
{
    /// <summary>
    /// Classe de base des modules relatif aux gestions des entités GisObject
    /// </summary>
    /// <typeparam name="TEntity">Classe des entités gérées dans le module actuel</typeparam>
    /// <typeparam name="TEntityView">Classe des vues correspondant aux entités actuelles</typeparam>
    /// <IsInUse value="true" />
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule
        where TEntity : class
        where TEntityView : ViewBase<TEntity>
    {
        #region Membres de Lanlavik.PV.Core.Map.UIMapForm.IMapModule

        /// <summary>
        /// Each descriptor is static, so there is one per closed TEntity/TEntityView combination.
        /// It pairs a command name with static handlers that reach the module through their event
        /// arguments, as the Move and Search handlers below do.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ZoomToFitCommandProperty = new(
            "ZoomToFit",
            ZoomToFitCommandProperty_Execute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ZoomToFitMapCommandProperty = new(
            "ZoomToFitMap",
            ZoomToFitMapCommandProperty_Execute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> AddMapObjectCommandProperty = new(
            "AddMapObject",
            AddMapObjectCommandProperty_Execute,
            AddMapObjectCommandProperty_CanExecute);

        /// <summary>
        /// The name comes from nameof of the instance command property, so a rename keeps the two
        /// in step. Descriptors with literal names such as "ZoomToFit" must be kept in step by
        /// hand.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> DeleteCommandProperty = new(
            nameof(DeleteCommand),
            DeleteCommandProperty_Execute,
            DeleteCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> CopyToCommandProperty = new(
            nameof(CopyToCommand),
            CopyToCommandProperty_Execute,
            CopyToCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ModifyMapObjectCommandProperty = new(
            "ModifyMapObject",
            ModifyMapObjectCommandProperty_Execute,
            ModifyMapObjectCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> MergeCommandProperty = new(
            "Merge",
            MergeCommandProperty_Execute,
            MergeCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> CutCommandProperty = new(
            "Cut",
            CutCommandProperty_Execute,
            CutCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> CreateHoleCommandProperty = new(
            "CreateHole",
            CreateHoleCommandProperty_Execute,
            CreateHoleCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> DeleteHoleCommandProperty = new(
            "DeleteHole",
            DeleteHoleCommandProperty_Execute,
            DeleteHoleCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> DistanceMeasureCommandProperty = new(
            nameof(DistanceMeasureCommand),
            DistanceMeasureCommand_Execute,
            DistanceMeasureCommand_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ViewCoordinateCommandProperty = new(
            nameof(ViewCoordinateCommand),
            ViewCoordinateCommandCommand_Execute,
            ViewCoordinateCommandCommand_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ManageTraceCommandProperty = new(
            nameof(ManageTraceCommand),
            ManageTraceCommandProperty_Execute);

        /// <summary>
        /// String value stored through the view's value-property mechanism rather than a backing
        /// field.
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<TEntity>, PVModule<TEntity, TEntityView>, string> SurfaceFormatProperty = new("SurfaceFormat");

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> AddTraceCommandProperty = new(
            nameof(AddTraceCommand),
            AddTraceCommandProperty_Execute,
            AddTraceCommandProperty_CanExecute);

        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> ThemeSettingsCommandProperty = new(
            nameof(ThemeSettingsCommand),
            ThemeSettingsCommand_Execute);

        /// <summary>
        /// Méthode exécutée juste avant le chargement des données.
        /// </summary>
        protected virtual void BeforeLoadData()
        {
        }

        /// <summary>
        /// Méthode appelée lorsqu'une mise à jour des données sur la carte est nécessaire
        /// </summary>
        /// <param name="e">Arguments de l'événement</param>
        private void OnNeedDataRefreshed(NeedDataRefreshedEventArgs e)
        {
            // Raises the event only when at least one handler is attached, so a module with no
            // listeners does nothing here.
            if (NeedDataRefreshed != null)
            {
                NeedDataRefreshed(this, e);
            }
        }

        #endregion

        #region Fonctionnalité "Localiser"

        /// <summary>
        /// Quelle action de l'outil de localisation peut-on envisager
        /// </summary>
        public LocalizeStep ToolLocalizeStep
        {
            get => _localizeStep;
            set
            {
                // Sets the value and raises the change notification only on a real change.
                // Assigning the same step again leaves bound UI untouched.
                if (value != _localizeStep)
                {
                    _localizeStep = value;
                    RaisePropertyChanged(nameof(ToolLocalizeStep));
                }
            }
        }

        /// <summary>
        /// Set by Localize. It is null when the view found for the key does not implement
        /// IMapObjectView, because the cast uses 'as'.
        /// </summary>
        public IMapObjectView ViewToLocalize { get; set; }


        /// <summary>
        /// Détermine si des objets sur la vue courante peuvent être localisés
        /// </summary>
        public virtual bool HasLocalisableObjects() => false;

        /// <summary>
        /// Déclenche le processus de Localisation dans l'application.
        /// Le processus, une fois actif, permet de sélectionner un objet carte et de lancer sa localisation.
        /// </summary>
        public void LaunchLocalize()
        {
            // First step of locating: mark the tool active, switch the map to selection so the
            // user can pick an object, and publish the Selecting step.
            _toolLocalizeActive = true;
            MainModule.MapMode = MapMode.Selection;
            ToolLocalizeStep = LocalizeStep.Selecting;
        }

        /// <summary>
        /// Déclenche la localisation d'un objet
        /// </summary>
        /// <param name="key">Clé de l'objet à localiser</param>
        public void Localize(EntityKey key)
        {
            // Second step: once a key is known, publish Localizing and resolve the view before the
            // locate tool starts, so the tool can read ViewToLocalize.
            _toolLocalizeActive = true;
            ToolLocalizeStep = LocalizeStep.Localizing;
            ViewToLocalize = GetViewFromEntityKey(key) as IMapObjectView;
            ActiveMapCreationTool(MapToolKind.Localize);
        }

        #endregion Fonctionnalité "Localiser"

        #region Déplacement d'objets sur la carte

        /// <summary>
        /// The Move commands check and run the same MapToolKind, so the button is enabled only when
        /// the tool it launches can run.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> MoveCommandProperty = new(
            nameof(MoveCommand),
            MoveCommandProperty_Execute,
            MoveCommandProperty_CanExecute);

        /// <summary>
        /// Availability comes straight from the current module's CanExecuteTool(MapToolKind.Move).
        /// </summary>
        private static void MoveCommandProperty_CanExecute(
            object sender,
            ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.Move);
        }

        /// <summary>
        /// Launches the move tool on the current module, the same module the CanExecute handler
        /// asked.
        /// </summary>
        private static void MoveCommandProperty_Execute(
           object sender,
           ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.Move);
        }

        /// <summary>
        /// Commande d'appel à l'outil de déplacement de l'objet
        /// </summary>
        public ViewCommand MoveCommand => GetValue(MoveCommandProperty);

        /// <summary>
        /// Same pattern as MoveCommand, using MapToolKind.EditMoveLabel for the object's label.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> MoveLabelCommandProperty = new(
            nameof(MoveLabelCommand),
            MoveLabelCommand_Execute,
            MoveLabelCommand_CanExecute);

        private static void MoveLabelCommand_CanExecute(
            object sender,
            ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.EditMoveLabel);
        }

        private static void MoveLabelCommand_Execute(
            object sender,
            ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.EditMoveLabel);
        }

        /// <summary>
        /// Récupère le MoveTool exécuté dans PVMapEngine
        /// </summary>
        public MoveTool MoveTool => PVMapEngine?.ActiveTool as MoveTool;

        /// <summary>
        /// Commande d'appel à l'outil de (dé)placement de l'étiquette de l'objet
        /// </summary>
        public ViewCommand MoveLabelCommand => GetValue(MoveLabelCommandProperty);
        #endregion


        #region Recherche

        /// <summary>
        /// A null parameter leaves the command always enabled. A non-null parameter is unboxed as a
        /// Concept.
        /// </summary>
        private static void SearchCommandProperty_CanExecute(
            object sender,
            ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Only the Localize concept is restricted: it is enabled only when the active sheet's
            // business kind is LocalizeConnect. Every other concept stays enabled.
            if (e.Parameter != null && (Concept)e.Parameter == Concept.Localize)
            {
                e.CanExecute = e.EntityView.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.LocalizeConnect;
            }
            else
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// The attribute names ActiveSheetId, which matches the CanExecute handler reading the
        /// active sheet.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        /// <summary>
        /// Commande d'appel de la fonctionnalité de recherche.
        /// </summary>
        public ViewCommand SearchCommand => GetValue(SearchCommandProperty);

        /// <summary>
        /// The field is declared after the property that reads it, but the handlers are static
        /// methods, so the order has no effect on what the descriptor holds.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TEntity>>.ViewCommandProperty<PVModule<TEntity, TEntityView>> SearchCommandProperty = new(
            nameof(SearchCommand),
            SearchCommandProperty_Execute,
            SearchCommandProperty_CanExecute
        );

        /// <summary>
        /// The static handler forwards the raw parameter to the instance method of the module
        /// carried by the event arguments.
        /// </summary>
        private static void SearchCommandProperty_Execute(
            object sender,
            ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.SearchCommandExecute(e.Parameter);
        }

        /// <summary>
        /// Affiche la fonctionnalité de recherche dans la barre latérale de l'application
        /// </summary>
        /// <param name="parameter">Paramètre de la recherche, représentant le concept des objets dans lesquels effectuer la recherche (exemple: Espace de culture, Couche de flore, Polyanalyse, etc.)</param>
        private void SearchCommandExecute(object parameter)
        {
            // Polygon, Point and Localize searches need a farm in the default filter. Without one,
            // the user gets a warning and the method returns before SearchConcept or SearchIsOpen
            // change. For example, a Point search with no farm leaves the sidebar closed.
            if (SearchNeedFarms((Concept)parameter) && !DefaultFilter.HaveFarms)
            {
                DialogBox.Warning("Core.Map.UIMapForm.UIMapForm.SearchingNeedsFarm");
                return;
            }
            // The concept is stored first, so it is already in place when SearchIsOpen changes.
            SearchConcept = (Concept)parameter;
            SearchIsOpen = true;
        }

        /// <summary>
        /// Vérifie si pour effectuer la recherche d'objet, un exploitant doit être sélectionné
        /// </summary>
        /// <param name="searchConcept">Concept pour lequel on souhaite lancer la recherche</param>
        /// <returns>Booléen indiquant si l'exploitant doit être sélectionné</returns>
        private static bool SearchNeedFarms(Concept searchConcept)
        {
            // Any concept other than these three, such as Concept.Nothing, is searched without
            // needing a farm.
            return searchConcept == Concept.Polygon ||
                   searchConcept == Concept.Point ||
                   searchConcept == Concept.Localize;
        }

        /// <summary>
        /// Exactly one available search shows the simple button. For example, a SearchCount of 1
        /// authorizes the button and not the drop-down.
        /// </summary>
        public RightType SearchToolBarButtonRightType => SearchCount == 1
            ? RightType.Authorized
            : RightType.NotAuthorized;

        /// <summary>
        /// Two or more searches use the drop-down instead. A SearchCount of 3 authorizes only the
        /// drop-down, and a SearchCount of 0 authorizes neither control.
        /// </summary>
        public RightType SearchToolBarDropDownButtonRightType => SearchCount > 1
            ? RightType.Authorized
            : RightType.NotAuthorized;

        /// <summary>
        /// Stored as a view value property. SearchCommandExecute sets it to true to open the search
        /// in the sidebar.
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<TEntity>, PVModule<TEntity, TEntityView>, bool> SearchIsOpenProperty = new("SearchIsOpen");
        public bool SearchIsOpen
        {
            get => GetValue(SearchIsOpenProperty);
            set => SetValue(SearchIsOpenProperty, value);
        }

        /// <summary>
        /// Plain auto-property with no change notification. SearchCommandExecute writes it just
        /// before opening the search.
        /// </summary>
        public Concept SearchConcept { get; set; }

        /// <summary>
        /// Permet de savoir combien de type de recherche sont implémenter dans le module
        /// </summary>
        public int SearchCount
        {
            get
            {
                // Recomputed on every read with no caching, so both RightType properties above
                // always reflect the current rights.
                int count = 0;

                // Each function right counts unless it is NotAuthorized, so the result ranges from
                // 0 to 4.
                if (FunctionManager.Instance.GetFunction("54").RightType != RightType.NotAuthorized)
                {
                    count++;
                }
                if (FunctionManager.Instance.GetFunction("77").RightType != RightType.NotAuthorized)
                {
                    count++;
                }
                if (FunctionManager.Instance.GetFunction("229").RightType != RightType.NotAuthorized)
                {
                    count++;
                }
                if (FunctionManager.Instance.GetFunction("182").RightType != RightType.NotAuthorized)
                {
                    count++;
                }
                return count;
            }
        }
        #endregion Recherche

        #region TabControl

        /// <summary>
        /// Selected tab index, kept as a view value property like SearchIsOpen.
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<TEntity>, PVModule<TEntity, TEntityView>, int> CurrentTabControlIndexProperty = new("CurrentTabControlIndex");
        public int CurrentTabControlIndex
        {
            get => GetValue(CurrentTabControlIndexProperty);
            set => SetValue(CurrentTabControlIndexProperty, value);
        }
        #endregion


        /// <summary>
        /// Default for modules with no selection support: a new empty list on each call. Derived
        /// modules override it.
        /// </summary>
        public virtual List<Guid> GetSelectedIds()
        {
            return new List<Guid>();
        }

        /// <summary>
        /// Default concept when the module exposes no selection, paired with the empty list from
        /// GetSelectedIds.
        /// </summary>
        public virtual Concept GetSelectedConcept()
        {
            return Concept.Nothing;
        }

        public event EventHandler<ExecutedEventArgs> NeedDataActualized;

        /// <summary>
        /// Module de fonction de filtre externe
        /// </summary>
        public Lanlavik.PV.Core.BusinessFilter.IBusinessFilterModule BusinessFilterModule
        {
            // Created on first read as a generic filter over TEntity, with this module as its
            // host.
            get
            {
                // A value assigned through the setter is returned as is, and its HostModule is not
                // set here. Assigning null makes the next read create a new default module.
                if (_businessFilterModule == null)
                {
                    _businessFilterModule = new PV.Core.BusinessFilter.GenericBusinessFilterModule<TEntity>();
                    _businessFilterModule.HostModule = this;
                }
                return _businessFilterModule;
            }
            set
            {
                _businessFilterModule = value;
            }
        }

        /// <summary>
        /// Clears every total on the current items without checking grouping, unlike
        /// InitGroupDataTotals.
        /// </summary>
        public void ClearDataTotal()
        {
            CurrentItems.DataTotal.Clear();
        }

        public void InitGroupDataTotals()
        {
            // Does nothing unless grouping with totals is on and both the items and their group
            // descriptions are non-empty. An ungrouped or empty list keeps its existing totals.
            if (IsGroupedWithTotals && !CurrentItems.IsNullOrEmpty() && !CurrentItems.GroupDescriptions.IsNullOrEmpty())
            {
                // Totals are cleared before being rebuilt, so sums from an earlier grouping do not
                // carry into the new tree.
                CurrentItems.DataTotal.Clear();

                // Sums are registered only when the items report no total or an uninitialized one.
                if (!CurrentItems.HasDataTotal || !CurrentItems.DataTotal.IsInitialized)
                {
                    foreach (KeyValuePair<string, string> keyValuePair in GroupNameTotals)
                    {
                        // An entry whose value equals its key, or whose value is empty, adds a
                        // plain sum on the key. For example, {"Surface", ""} calls
                        // AddSum("Surface"), while {"Surface", "Area"} calls AddSum("Area",
                        // "Surface").
                        if (keyValuePair.Key == keyValuePair.Value || keyValuePair.Value.IsNullOrEmpty())
                        {
                            CurrentItems.DataTotal.AddSum(keyValuePair.Key);
                        }
                        else
                        {
                            CurrentItems.DataTotal.AddSum(keyValuePair.Value, keyValuePair.Key);
                        }
                    }
                }

                if (CurrentItems.HasDataTotal)
                {
                    // The tree levels follow the group descriptions in order, each read as a
                    // PropertyGroupDescription's property name. A group description of any other
                    // type makes the cast throw. For example, grouping by Farm then Crop gives the
                    // levels ["Farm", "Crop"].
                    CurrentItems.DataTotal.InitTree(CurrentItems.GroupDescriptions.Select(groupDescription =>
                        ((System.Windows.Data.PropertyGroupDescription)groupDescription).PropertyName).ToArray());
                    // Totals are computed only after the tree exists, so they are laid out on the
                    // grouping just built.
                    CurrentItems.InitTotals();
                }
            }
        }

        public virtual void CanMergeGeo(BusinessResult businessResult)
        {
            //A surcharger dans les modules de GeoObject
        }

        /// <summary>
        /// Retourne le type de configuration actuelle du service
        /// </summary>
        public ConfigurationType GetCurrentConfigurationType()
        {
            // Reads through CurrentServiceProvider, so it uses the substituted provider when one
            // has been set.
            return CurrentServiceProvider.CurrentConfigurationType;
        }

        /// <summary>
        /// Accède au service provider courant de l'application
        /// </summary>
        public Lanlavik.ServiceModel.ServiceProvider CurrentServiceProvider
        {
            get
            {
                // Falls back to the global ServiceProvider.Instance on first read. Assigning null
                // through the internal setter makes the next read fall back again.
                if (_currentServiceProvider == null)
                {
                    _currentServiceProvider = Lanlavik.ServiceModel.ServiceProvider.Instance;
                }
                return _currentServiceProvider;
            }
            internal set
            {
                _currentServiceProvider = value;
            }
        }

        #region ProtoGisObject
        /// <summary>
        /// Classe privé représentant un objet carte en attente de suppression
        /// </summary>
        private class GeoObjectPendingDelete
        {
            /// <summary>
            /// Visibility of the object at the moment it was queued, captured by the constructor.
            /// </summary>
            public bool WasVisible { get; set; }
            public GeoObject GeoObject { get; set; }

            public GeoObjectPendingDelete(GeoObject geoObject, bool isVisible)
            {
                this.GeoObject = geoObject;
                this.WasVisible = isVisible;
            }
        }
        #endregion
    }
}
