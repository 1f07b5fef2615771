/*
 * Extends the action entry module with supply dialogs and commands that work on the action list
 * held in CurrentItems. DisplaySupplyForm opens a modal editor for one product, chosen by its
 * category. After an OK close it refreshes what depends on that product: phyto targets through
 * UpdateLookupActionSupplyTargetDataProvider, or fertilizer data through UpdateFertiDataInActions,
 * which also reloads the plot lookup. The split command replaces the single selected action with
 * the actions built by SplitActionForm, then rebuilds their lookups, caution flags and the plot
 * ids held by _mileosUIHelper. The import command authenticates for the one farm in DefaultFilter,
 * runs an import wizard, imports and deletes the downloaded file, saves the last import date and
 * reloads the list.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Farmtrack;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Action.CompleteRealized;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.Split;
using Lanlavik.PV.Core.Farmtrack;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    ///  Classe de module pour le formulaire de saisie des actions.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, Action.InputAction.ActionView>, ICropProvider

    {

        #region SupplyManagement

        /// <summary>
        /// Selon le type de produit, affiche la form de gestion commune des produits
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="supplyCategory"></param>
        private bool DisplaySupplyForm(Guid supplyId, SupplyCategories supplyCategory, object parameter)
        {
            // Stays false unless the dialog closes with OK. A Cancel close, or a category with no
            // case below, returns false.
            bool supplyChanged = false;

            // Each case builds a fresh input module for the category and loads its business
            // filter. It copies this module's default filter settings into it, loads the product
            // by supplyId and shows it in a modal form whose control is bound to the module's
            // CurrentItems.
            switch (supplyCategory)
            {
                case SupplyCategories.Phyto:
                    {
                        Lanlavik.PV.Core.Supply.Phyto.InputPhytoModule phytoModule = new Supply.Phyto.InputPhytoModule() { PhytoFilter = new PhytoFilter() };
                        phytoModule.LoadBusinessFilterModule();
                        phytoModule.PhytoFilter.DefaultFilterSettings = this.ActionFilter.DefaultFilterSettings;

                        HashSet<Guid> cropIds;

                        // Target and treatment kind come from the supply line selected in the
                        // current action, so a current action and a current supply line must exist
                        // before this case runs.
                        var currentSupply = CurrentItems.CurrentItem.ActionSupplies.CurrentItem;

                        var currentTarget = currentSupply.TargetId;
                        // TreatmentKindId is read from the keyed ActionSupplyTargetId only when
                        // both the key and that field are set; otherwise null is passed on to
                        // LoadPhyto.
                        Guid? treatmentKindId = (currentSupply.ActionSupplyTargetId != null && currentSupply.ActionSupplyTargetId["TreatmentKindId"] != null)
                                ? (Guid?)currentSupply.ActionSupplyTargetId["TreatmentKindId"]
                                : null;

                        // Cas ActionSupply
                        if (parameter.ToString() == "ActionSupply")
                        {
                            // For the action supply grid, the crops of every plot of the action
                            // are used: three plots on two crops give two ids. parameter must not
                            // be null here, because ToString is called on it.
                            cropIds = new HashSet<Guid>(CurrentItems.CurrentItem.ActionPlots.Select(item => item.CropId).Distinct());
                        }
                        // Sinon : cas des supportsProdFact
                        else
                        {
                            // Otherwise only the crop of the plot currently selected in the
                            // current supply line's prod-fact supports is used, giving a set of
                            // exactly one id.
                            cropIds = new HashSet<Guid>() { CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupportProdFacts.CurrentItem.CurrentPlot.CropId };
                        }
                        // LoadPhyto receives the product id together with the crop set, target and
                        // treatment kind gathered above.
                        phytoModule.LoadPhyto(supplyId, cropIds, currentTarget, treatmentKindId);


                        Supply.Phyto.InputPhytoDetailControl usercontrol = new Supply.Phyto.InputPhytoDetailControl();
                        usercontrol.DataContext = phytoModule.CurrentItems;
                        // The using block disposes the form after the dialog closes, whatever
                        // result the dialog returns.
                        using (UIModalForm form = new UIModalForm(phytoModule, usercontrol, ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.PhytoListTitle")))
                        {
                            DialogResult dialogResult = form.ShowDialog(false);
                            //Pour Mileos : Phyto modifiés ?
                            if (dialogResult == DialogResult.OK)
                            {
                                // Reload due to potential new Phyto creation
                                this.UpdateLookupActionSupplyTargetDataProvider();
                                supplyChanged = true;
                            }
                        }
                        break;
                    }
                case SupplyCategories.Seed:
                    {
                        Supply.Seed.InputSeedModule seedModule = new Supply.Seed.InputSeedModule() { SeedFilter = new SeedFilter() };
                        seedModule.LoadBusinessFilterModule();
                        seedModule.SeedFilter.DefaultFilterSettings = this.ActionFilter.DefaultFilterSettings;
                        // Seed, fertilizer and other supply products are loaded by id only, with
                        // no crop, target or treatment kind context.
                        seedModule.LoadSeed(supplyId);

                        Supply.Seed.InputSeedDetailControl usercontrol = new Supply.Seed.InputSeedDetailControl();
                        usercontrol.DataContext = seedModule.CurrentItems;
                        using (Lanlavik.PV.Common.UIModalForm form = new Lanlavik.PV.Common.UIModalForm(seedModule, usercontrol, Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Seed.InputSeedForm.FormTitle")))
                        {
                            DialogResult dialogResult = form.ShowDialog(false);
                            //Pour Mileos : Semences modifiées ?
                            supplyChanged = (dialogResult == DialogResult.OK);
                        }
                        break;
                    }
                case SupplyCategories.Fertilizer:
                    {
                        Supply.Fertilizer.InputFertilizerModule fertilizerModule = new Supply.Fertilizer.InputFertilizerModule() { FertilizerFilter = new FertilizerFilter() };
                        fertilizerModule.LoadBusinessFilterModule();
                        fertilizerModule.FertilizerFilter.DefaultFilterSettings = this.ActionFilter.DefaultFilterSettings;
                        fertilizerModule.LoadFertilizer(supplyId);

                        var form = new Supply.Fertilizer.InputFertilizerDetailControl();
                        form.DataContext = fertilizerModule.CurrentItems;

                        var usercontrol = form;
                        // The fertilizer editor is marked read-only when either the action detail
                        // right or the supply content right is ReadOnly.
                        fertilizerModule.IsSenderReadOnly = ActionDetailRightType == RightType.ReadOnly || SupplyContentRightType == RightType.ReadOnly;

                        using (UIModalForm modalForm = new UIModalForm(fertilizerModule, usercontrol, ApplicationResources.Instance.GetString("Core.Supply.Fertilizer.InputFertilizerForm.FertilizerListTitle")))
                        {
                            DialogResult dialogResult = modalForm.ShowDialog(false);
                            //Si les fertilisants ont été modifiés, rechargement des actions en cours pour mettre à jour les produits et leur valeur N
                            //Le rechargement se fait pour toutes les actions en cours excepté l'action qui est en train d'être modifié puisque les produits seront affichés à partir du lookup
                            if (dialogResult == DialogResult.OK)
                            {
                                // Runs before supplyChanged is set, so the other actions and the
                                // plot lookup already reflect the edited fertilizer when the
                                // caller sees true.
                                UpdateFertiDataInActions(fertilizerModule, supplyId);
                                supplyChanged = true;
                            }
                        }
                        break;
                    }
                case SupplyCategories.OtherSupply:
                    {
                        Supply.OtherSupply.InputOtherSupplyModule otherSupplyModule = new Supply.OtherSupply.InputOtherSupplyModule() { OtherSupplyFilter = new OtherSupplyFilter() };
                        otherSupplyModule.LoadBusinessFilterModule();
                        otherSupplyModule.OtherSupplyFilter.DefaultFilterSettings = this.ActionFilter.DefaultFilterSettings;
                        otherSupplyModule.LoadOther(supplyId);

                        Supply.OtherSupply.InputOtherSupplyDetailControl usercontrol = new Supply.OtherSupply.InputOtherSupplyDetailControl();
                        usercontrol.DataContext = otherSupplyModule.CurrentItems;
                        using (Lanlavik.PV.Common.UIModalForm form = new Lanlavik.PV.Common.UIModalForm(otherSupplyModule, usercontrol, Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.OtherSupply.InputOtherSupplyForm.FormTitle")))
                        {
                            DialogResult dialogResult = form.ShowDialog(false);
                            //Pour Mileos: Autres produits modifiés ?
                            supplyChanged = (dialogResult == DialogResult.OK);
                        }
                        break;
                    }
            }
            // A true result only means that the dialog closed with OK, not that any value actually
            // differs.
            return supplyChanged;
        }



        /// <summary>
        /// Mets à jour les informations du produit engrais dans les actions autres que l'action courante
        /// </summary>
        /// <param name="fertilizerModule"></param>
        /// <param name="fertilizerId"></param>
        private void UpdateFertiDataInActions(Supply.Fertilizer.InputFertilizerModule fertilizerModule, Guid fertilizerId)
        {
            // Does nothing when the fertilizer module reports no fertilizer with changed data. In
            // that case the other actions, the plot lookup and the refresh flag are all left
            // untouched.
            if (fertilizerModule.FertilizerIdsWithFertiChange.Any())
            {
                foreach (var action in CurrentItems)
                {
                    //Seulement sur les actions déjà préparés
                    if ((action != CurrentItem) && (action.ActionSupplies != null) && action.ActionSupplies.Any(supply => supply.ProdFactId == fertilizerId))
                    {
                        // Only actions whose supplies are loaded and contain this fertilizer are
                        // reset. Actions with null supplies fail the condition above, so an action
                        // reset once is skipped on a later pass.
                        action.Entity.ActionSupplies = null;
                    }
                }
                // Called once, after the loop, and only when some fertilizer data changed.
                fertilizerModule.UpdateFertiData();

                //recharge les parcelles pour considérer les forçages
                BusinessResult br;
                // The reload reports through br, and the result is checked at once by
                // CheckBusinessResult.
                ReloadLookupPlotDataProvider(out br);
                CheckBusinessResult(br);

                _needToRefreshTotalRatioIfCancelEdit = true;

            }
        }



        /// <summary>
        /// Recharges les parcelles pour considérer les forçages
        /// </summary>
        /// <param name="br"></param>
        private void ReloadLookupPlotDataProvider(out BusinessResult br)
        {
            // The lookup is cleared first, so after the call it holds only the plots loaded here
            // and no earlier entries.
            this.LookupPlotDataProviderDescription.Clear();

            var lookupPlotFilter = new LookupPlotFilter();
            // Plot ids are gathered from every action whose plots are loaded. Actions with null
            // ActionPlots add nothing, and duplicates across actions collapse in the HashSet: two
            // actions on plots A,B and B,C give three ids.
            HashSet<Guid> idsToLoad = CurrentItems.Where(action => action.ActionPlots != null)
                                                     .SelectMany(action => action.ActionPlots)
                                                     .Select(ap => ap.PlotId).ToHashSet();
            lookupPlotFilter.IdsToLoad = idsToLoad;
            lookupPlotFilter.LoadingLevel = LoadingLevel.Medium;
            lookupPlotFilter.PlotInfoLevels = PlotInfoLevels.AveragePlotLevel;
            // The load is limited to the harvest year of DefaultFilter, at Medium loading level
            // and AveragePlotLevel plot info.
            lookupPlotFilter.HarvestYearIds = new List<Guid> { DefaultFilter.HarvestYearId };
            this.LookupPlotDataProviderDescription.GetEntities(lookupPlotFilter, out br);

        }



        /// <summary>
        /// Fonction pour mettre à jour l'état licensé ou non des cibles 
        /// </summary>
        private void UpdateLookupActionSupplyTargetDataProvider()
        {
            // Clearing first drops targets of products that are no longer on the current action.
            this.LookupActionSupplyTargetDataProviderDescription.Clear();

            BusinessResult br;

            // Runs one target query per distinct product id on the current action's supply lines:
            // three lines using two products issue two queries. Each query's result is checked
            // before the next query runs.
            foreach (Guid phyto in CurrentItems.CurrentItem.ActionSupplies.Select(supply => supply.ProdFactId).Distinct())
            {
                var lookupActionSupplyTargetFilter = new LookupActionSupplyTargetFilter()
                {
                    DataKinds = DataKinds.Phyto,
                    LoadingLevel = LoadingLevel.Std,
                    DisplayUnapprovedTargets = this.ActionSettings.ActionUserSettings.IsUnlicensedTargetShowed == 1,
                    CropIds = CurrentItems.CurrentItem.ActionCropHarvestIds,
                    PhytoId = phyto,
                    ActionDate = CurrentItems.CurrentItem.ActionDescription.StartingDate
                };

                LookupActionSupplyTargetDataProviderDescription.GetEntities(lookupActionSupplyTargetFilter, out br);
                CheckBusinessResult(br);
            }


            // Second pass: the target keys already chosen on the current action's supply lines are
            // collected so those exact targets are also loaded by id at Medium level. Null lines
            // and lines without a target are skipped, and duplicate keys collapse in the set.
            var intrantIds = new HashSet<EntityKey>();

            foreach (ActionSupplyView actionSupply in this.CurrentItems.CurrentItem.ActionSupplies)
            {
                if (actionSupply != null && actionSupply.ActionSupplyTargetId != null)
                    intrantIds.Add(actionSupply.ActionSupplyTargetId);
            }

            // Skipped when no supply line has a target, so no by-id load is issued with an empty
            // id set.
            if (intrantIds.Any())
            {
                var loadingListManager = new LoadingListManager<Lanlavik.PV.Common.Action.Action>();

                var lookupActionSupplyTargetFilter = new LookupActionSupplyTargetFilter()
                {
                    IdsToLoad = intrantIds,
                    LoadingLevel = LoadingLevel.Medium,
                    DataKinds = DataKinds.Phyto
                };

                loadingListManager.GetEntities(lookupActionSupplyTargetFilter);
                // LoadEntities hands the loaded targets to this module and reports through br,
                // which is checked afterwards.
                loadingListManager.LoadEntities(this, out br);

                CheckBusinessResult(br);
            }
        }



        #endregion



        /// <summary>
        /// These DependOn attributes list the list and current-item states that the split command's
        /// availability is tied to, including the selection state of every item.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.IsEmpty))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentPosition))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(CurrentItems.CurrentItem.IsEditing))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(CurrentItems.CurrentItem.IsModified))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(CurrentItems.CurrentItem.IsAdded))]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand SplitActionCommand => GetValue(SplitActionCommandProperty);



        /// <summary>
        /// Enabled only when the user may add actions and exactly one action is selected that is
        /// neither being edited nor being modified. A null list or a null selection leaves the
        /// command disabled.
        /// </summary>
        private static void SplitActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
            e.CanExecute = false;

            if (!e.EntityView.CanUserAddAction)
                return;

            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.SelectedItems != null && e.EntityView.CurrentItems.SelectedItems.Count == 1 &&
                !e.EntityView.CurrentItems.SelectedItems[0].IsEditing && !e.EntityView.CurrentItems.SelectedItems[0].IsModifying)
            {
                e.CanExecute = true;
                return;
            }

            e.CanExecute = false;
        }



        /// <summary>
        /// Delegates to SplitCurrentAction, which acts on CurrentItems.CurrentItem rather than on
        /// the selected item checked in CanExecute.
        /// </summary>
        private static void SplitActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            e.EntityView.SplitCurrentAction();
        }



        private void SplitCurrentAction()
        {
            using (var form = new SplitActionForm(null))
            {
                // The form loads the current action by id. If loading fails, the result is
                // reported and the list is left unchanged.
                var br = form.LoadData(CurrentItems.CurrentItem.Id, ActionFilter.DefaultFilterSettings.Clone());

                CheckBusinessResult(br);

                if (!br.IsSuccess)
                    return;

                // New actions from the split are offered Realized as their advised status.
                form.Module.AdvisedNewStatus = ActionStatuses.Realized;

                form.ShowDialog();

                // An empty NewActions collection, for example after a dialog closed without
                // splitting, leaves the list untouched.
                if (form.Module.NewActions.Count == 0)
                    return;

                // The original action is removed before the new ones are added, so the split
                // results take its place in the list.
                CurrentItems.RemoveCurrentItem();

                // The ids are captured first so that only the views built for the new actions get
                // their supply caution refreshed; other actions are not touched.
                var newIds = new HashSet<Guid>(form.Module.NewActions.Select(item => item.Id));
                CurrentItems.AddRangeEntity(form.Module.NewActions);
                br = new BusinessResult();
                this.InitializeActionLookups(form.Module.NewActions, br);
                CheckBusinessResult(br);

                foreach (var currentItem in CurrentItems.Where(item => newIds.Contains(item.Id)))
                    RefreshSuppliesHasCaution(currentItem);

                // Registers the plots of the new actions with _mileosUIHelper, and the result of
                // any reload is checked.
                CheckBusinessResult(AddPlotIdsToMileosUIHelper(form.Module.NewActions));
            }
        }



        public CompleteRealizedManager CompleteRealized { get; private set; }



        /// <summary>
        /// Actions without loaded plots are reloaded by id at Medium level with crop info so that
        /// their plot ids can still be registered. The returned result is the outcome of that load,
        /// or the fresh BusinessResult when no load was needed.
        /// </summary>
        private BusinessResult AddPlotIdsToMileosUIHelper(IList<Lanlavik.PV.Common.Action.Action> actions)
        {
            BusinessResult br = new BusinessResult();
           
            if(actions.Any(x => x.ActionPlots == null))
            {
                List<Guid> ids = actions.Where(x => x.ActionPlots == null).Select(x => x.Id).ToList();
                ActionCollection loadedActions =  ServiceProviderHelper<IInputActionService>.Instance.LoadActions(ids, LoadingLevel.Medium, ActionInfoLevels.Crops, ActionFilter, out br);
                // Plot ids are registered under the current harvest year id, or under null when
                // there is no current harvest year.
                this._mileosUIHelper.AddPlotIds(loadedActions.SelectMany(a => a.ActionPlots).Select(ap => ap.PlotId), CurrentHarvestYear?.YearId);
            }
            // Actions with null or empty plots are filtered out here. The ones reloaded above were
            // already added from the loaded copies.
            this._mileosUIHelper.AddPlotIds(actions.Where(a => a.ActionPlots.IsNotNullOrEmpty())
                            .SelectMany(a => a.ActionPlots)
                            .Select(ap => ap.PlotId), CurrentHarvestYear?.YearId);
            return br;
        }
        /// <summary>
        /// Overload for views, with no null filter: every view must have ActionPlots set, or
        /// SelectMany fails.
        /// </summary>
        private void AddPlotIdsToMileosUIHelper(IList<Lanlavik.PV.Core.Action.InputAction.ActionView> actionViews)
        {
            this._mileosUIHelper.AddPlotIds(actionViews.SelectMany(a => a.ActionPlots)
                                                    .Select(ap => ap.PlotId), CurrentHarvestYear?.YearId);
        }


        #region Action Printings

        /// <summary>
        /// commande d'impressions pour les interventions
        /// </summary>
        public DelegateCommand ActionPrintingsCommand => APC.PrintingCommand;

        #endregion

        /// <summary>
        /// Returns Creation only on a Customer configuration where function "293" exists with a
        /// right other than Nothing and function "99" has the creation right. Every other
        /// combination gives Nothing.
        /// </summary>
        public static RightType FarmtrackImportOverrideRightType
        {
            get
            {
                if (Lanlavik.ServiceModel.ServiceProvider.Instance.CurrentConfigurationType == Lanlavik.ServiceModel.Configuration.ConfigurationType.Customer
                    // Permettre la selection de client farmtrack & fonction renseigné dans les droits pour le serveur client & etre en licence création
                    && FunctionManager.Instance.GetFunction("293") != null
                    && FunctionManager.Instance.GetFunction("293").RightType != RightType.Nothing
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    return RightType.Creation;
                }
                else
                {
                    return RightType.Nothing;
                }
            }
        }

        #region Import Farmtrack

        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand FarmtrackImportCommand => _farmtrackImportCommand ?? (_farmtrackImportCommand = new DelegateCommand(nameof(FarmtrackImportCommand), typeof(InputActionModule), FarmtrackImportCommand_Execute));

        private void FarmtrackImportCommand_Execute(object parameter)
        {
            // On bloque import farmtrack car trop complexe à gérer avec plusieurs exploitations (filtre parcellaire)
            if (DefaultFilter.FarmIds.Count != 1)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.FarmtrackDefaultFilterError"), System.Windows.MessageBoxButton.OK);
                return;
            }

            // Essai authentification auprès de farmtrack
            var farmtrackAuth = FarmtrackAuth(DefaultFilter.FarmIds[0], DefaultFilter.HarvestYearId);
            // Stops when the authentication result fails the check or carries no settings value.
            // That value is needed both by the import manager and for saving the date.
            if (!base.CheckBusinessResult(farmtrackAuth) || farmtrackAuth.Value == null)
                return;

            // The manager is built from DefaultFilter and the authenticated settings. The wizard
            // form proxy receives the manager's visual communication object before Execute runs.
            FarmtrackImportManager importFarmTrackManager = new FarmtrackImportManager(DefaultFilter, farmtrackAuth.Value);

            (Lanlavik.Windows.UIFormProxy<WizardFarmtrackImportFormProxy>.Instance.GetInstance() as Lanlavik.Windows.UIFormBase).SetParam(importFarmTrackManager.FarmtrackImportVisualCommunication);

            // Execute runs the wizard. Afterwards, either Cancel or an empty FarmtrackFilePath
            // ends the command without importing anything.
            importFarmTrackManager.Execute();
            // Pas de téléchargement des fichiers CSV si l'utilisateur veut juste modifier les paramètres.
            if (importFarmTrackManager.FarmtrackHelper.Cancel)
                return;

            if (string.IsNullOrEmpty(importFarmTrackManager.FarmtrackFilePath))
            {
                // L'utilisateur a valider directement la fenêtre sans faire de téléchargement de fichier. On informe juste qu'il n'y a rien téléchargé
                Lanlavik.Windows.DialogBox.ShowInformation("Core.Action.InputActionForm.FarmtrackNoData");
                return;
            }


            // The file is deleted after the import, whatever the import returned. If the file is
            // already gone at that point, the import is treated as failed and the last import date
            // is not saved.
            bool isImportFarmtrackOK = ExecuteFarmTrackImport(importFarmTrackManager.FarmtrackFilePath);

            // Supprime zip temporaire
            if (File.Exists(importFarmTrackManager.FarmtrackFilePath))
                File.Delete(importFarmTrackManager.FarmtrackFilePath);
            else
                isImportFarmtrackOK = false;

            // Met a jour le parametrage
            if (isImportFarmtrackOK)
                UpdateFarmTrackLastImportDate(farmtrackAuth.Value, importFarmTrackManager.FarmtrackImportParameters.EndDate.Value);

            // Rafraichi la liste des interventions
            var actionViewsCount = this.CurrentItems.Count;
            // The count taken before the reload lets group totals be initialised only when an
            // empty list becomes non-empty: 0 before and 12 after triggers it, while 5 before does
            // not.
            LoadData(ActionInfoLevels.Supplies | ActionInfoLevels.WithoutDatabaseEdition);

            // Force l'initialisation si liste complètement vide
            if (actionViewsCount == 0 && this.CurrentItems.Count > 0)
                InitGroupDataTotals();
        }

        /// <summary>
        /// Stores the new date on the settings and saves them through the service with the flag
        /// true; the save result is checked.
        /// </summary>
        private void UpdateFarmTrackLastImportDate(FarmtrackSettings farmtrackSettings, DateTime lastImportDate)
        {
            farmtrackSettings.LastImportDate = lastImportDate;
            var br = ServiceProviderHelper<IFarmtrackService>.Instance.SaveSettings(farmtrackSettings, true);
            base.CheckBusinessResult(br);
        }
        #endregion Import farmtrack

    }

}
