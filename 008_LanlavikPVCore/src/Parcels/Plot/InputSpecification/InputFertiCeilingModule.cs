/*
 * Edits ceiling records (FertiCeiling) and their crop groups in a list module that saves the
 * current item. Crop groups load on demand: showing the groups property, or changing the
 * crop-ceiling flag, triggers a filtered service call that attaches groups to the current entity
 * after their lookups are loaded. Setting the flag to null or 0 replaces the groups with one
 * default group. Saving runs in the manager's SaveExecuted handler and picks delete, add or
 * update, building the update's info level from what changed. A modal crop selector fills the
 * current group's crop ids and name, hiding crops already used by the other groups.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    /// <summary>
    /// Module servant à la saisie du plafonnement
    /// </summary>
    public class InputFertiCeilingModule : PVModule<FertiCeiling, FertiCeilingView>
    {
        #region Constructors et properties

        /// <summary>
        /// Longeur maximum de l'attribut name pour un groupe de ciblage du plafonnement
        /// </summary>
        public static readonly int FertiCeilingCropGroupNameMaxLength = 70;

        /// <summary>
        /// Commande pour afficher les cultures d'un groupe
        /// </summary>
        public static readonly ViewCommandProperty<InputFertiCeilingModule> SelectCropIdsCommandProperty = new ViewCommandProperty<InputFertiCeilingModule>("SelectCropIdsCommand", SelectCropIdsCommandProperty_Execute);

        /// <summary>
        /// Retourne le type de droit à utiliser pour le navigateur sur les groupes de ciblage
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsCropCeiling")]
        public RightType CropGroupNavigatorRightType
        {
            // Write access is granted only when the flag equals exactly 1; null, 0 or any other
            // value gives Deny. Unlike CanUserAddFertiCeilingCrop, the current item is read
            // without a null check.
            get
            {
                if (CurrentItems.CurrentItem.IsCropCeiling.HasValue && CurrentItems.CurrentItem.IsCropCeiling.Value == 1)
                {
                    return RightType.Write;
                }

                return RightType.Deny;
            }
        }

        /// <summary>
        /// Retourne la possibilité d'ajouter un groupe de plafonnement ou non
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsCropCeiling")]
        public bool CanUserAddFertiCeilingCrop
        {
            // Same rule as CropGroupNavigatorRightType (true only for a flag of 1), but a missing
            // current item or a null flag yields false.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.IsCropCeiling.HasValue)
                    {
                        return CurrentItems.CurrentItem.IsCropCeiling.Value == 1;
                    }
                    
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Commande pour afficher les cultures d'un groupe
        /// </summary>
        public ViewCommand SelectCropIdsCommand
        {
            get
            {
                // Returns the command registered by the static property, whose execute handler is
                // the static SelectCropIdsCommandProperty_Execute.
                return GetValue(SelectCropIdsCommandProperty);
            }
        }

        /// <summary>
        /// Crée un module
        /// </summary>
        public InputFertiCeilingModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // The first two events are raised through static properties of FertiCeilingView, so
            // each subscription ties them to this module instance.
            FertiCeilingView.IsCropCeilingProperty.Changed += this.IsCropCeilingProperty_Changed;
            FertiCeilingView.FertiCeilingCropGroupsProperty.LoadingValueOnVisible += this.FertiCeilingCropGroupsProperty_LoadingValueOnVisible;
            // All persistence work is done in Manager_SaveExecuted, which reports its outcome
            // through e.Success.
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;

            // The confirmation text shown before a delete comes from FertiCeilingDeleteManager.
            CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Méthode appelée lorsque la propriété cible sur plafonnement a été modifiée
        /// </summary>
        /// <param name="sender">Objet qui a levé cet évènement</param>
        /// <param name="e">Paramètre de l'évènement</param>
        private void IsCropCeilingProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiCeiling, FertiCeilingView, int?> e)
        {
            // Loading first ensures the group collection exists before it is cleared; the existing
            // groups are then discarded whatever the new flag value is.
            LoadFertiCeilingCropGroups(e.EntityView);

            e.EntityView.FertiCeilingCropGroups.Clear();

            // A null or 0 flag leaves exactly one default group from FertiCeilingRule; any other
            // value leaves the list empty for the user to fill.
            if (!e.CurrentValue.HasValue || e.CurrentValue.Value == 0)
            {
                e.EntityView.FertiCeilingCropGroups.AddEntity(FertiCeilingRule.CreateDefaultFertiCeilingCropGroup());

                foreach(FertiCeilingCropGroupView item in e.EntityView.FertiCeilingCropGroups)
                {
                    // Rights are refreshed on each group so the new default group gets the rights
                    // matching the new flag value.
                    item.UpdateRightTypes();
                }
            }
        }

        /// <summary>
        /// Method called when the FertiCeilingCropGroupsProperty loading value on visible
        /// </summary>
        /// <param name="sender">Object which raise the event</param>
        /// <param name="e">Event args</param>
        private void FertiCeilingCropGroupsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<FertiCeilingView> e)
        {
            // Groups are fetched only when their property becomes visible, not when the ceiling
            // itself loads.
            LoadFertiCeilingCropGroups(e.ParentView);
        }
        #endregion

        #region Load

        /// <summary>
        /// Load FertiCeilingCropGroups
        /// </summary>
        /// <param name="view"></param>
        private void LoadFertiCeilingCropGroups(FertiCeilingView view)
        {
            // Any non-null collection, even an empty one, is kept; this makes repeated calls cheap
            // and stops a reload from overwriting unsaved group edits.
            if (view.FertiCeilingCropGroups != null)
            {
                return;
            }

            FertiCeilingFilter filter = new FertiCeilingFilter();
            // The filter targets only this entity's id.
            filter.FertiCeilingIds = new List<Guid>(1) { view.Entity.Id };
            // The return value is ignored; LoadData reports failures itself through
            // CheckBusinessResult.
            LoadData(filter, FertiCeilingInfoLevel.FertiCeilingCropGroups);
        }

        /// <summary>
        /// Load FertiCeiling entity
        /// </summary>
        /// <param name="filter">Filters</param>
        /// <param name="infoLevel">Info Level</param>
        public bool LoadData(FertiCeilingFilter filter, FertiCeilingInfoLevel infoLevel)
        {
            // An info level that matches neither case (such as None) skips both branches and
            // returns the success state of this freshly created result.
            BusinessResult<FertiCeilingCollection> businessResult = new BusinessResult<FertiCeilingCollection>();
            switch (infoLevel)
            {
                case FertiCeilingInfoLevel.SelfFertiCeiling:
                    businessResult = ServiceModel.ServiceProviderHelper<IInputFertiCeilingService>.Instance.LoadFertiCeilings(LoadingLevel.WithLookups, filter, FertiCeilingInfoLevel.SelfFertiCeiling);
                    CheckBusinessResult(businessResult);
                    // Nothing is loaded when the call fails or returns no entity; lookup errors
                    // are merged into the result but do not stop CurrentEntities from being
                    // replaced.
                    if (businessResult.IsSuccess && businessResult.Value.Count > 0)
                    {
                        businessResult.Merge(InitializeLookups(businessResult.Value));
                        CurrentEntities.LoadFrom(businessResult.Value);
                    }
                    break;
                case FertiCeilingInfoLevel.FertiCeilingCropGroups:
                    // Only the first returned entity's groups are used, and they are assigned to
                    // CurrentItems.CurrentItem, not to the view passed to
                    // LoadFertiCeilingCropGroups.
                    businessResult = ServiceModel.ServiceProviderHelper<IInputFertiCeilingService>.Instance.LoadFertiCeilings(LoadingLevel.WithoutLookup, filter, FertiCeilingInfoLevel.FertiCeilingCropGroups);
                    CheckBusinessResult(businessResult);
                    if (businessResult.IsSuccess && businessResult.Value.Count > 0)
                    {
                        businessResult.Merge(InitializeLookups(businessResult.Value));
                        CurrentItems.CurrentItem.Entity.FertiCeilingCropGroups = businessResult.Value[0].FertiCeilingCropGroups;
                    }
                    break;
            }


            return businessResult.IsSuccess;
        }

        /// <summary>
        /// Initialize FertiCeilings lookups
        /// </summary>
        /// <param name="fertiCeilings">Fertilizes' lookups</param>
        private BusinessResult InitializeLookups(FertiCeilingCollection fertiCeilings)
        {
            // Rejects a null collection before any lookup request is built.
            Common.ParameterHelper.CheckNullParameter(fertiCeilings, "fertiCeilings");

            // Requests are registered with GetEntities, and the LoadEntities call at the end
            // returns the combined result.
            UIManager.LoadingListManager shListManager = new UIManager.LoadingListManager(this);
            shListManager.GetEntities<LookupFertiCeilingCalculModeFilter>(new LookupFertiCeilingCalculModeFilter {LoadingLevel = LoadingLevel.WithLookups });

            // Gathers crop ids from all groups of all entities, skipping null group lists and null
            // crop lists; groups {A,B} and {B,C} give the set {A,B,C}.
            HashSet<Guid> cropIds = new HashSet<Guid>(fertiCeilings.Where(item => item.FertiCeilingCropGroups != null)
                                                                 .SelectMany(item => item.FertiCeilingCropGroups)
                                                                 .Where(item => item.CropIds != null)
                                                                 .SelectMany(item => item.CropIds).Distinct());

            // With no crop ids, only the calculation-mode lookup is requested.
            if (cropIds.Count > 0)
            {
                shListManager.GetEntities<LookupCropFilter>(new LookupCropFilter {LoadingLevel = LoadingLevel.WithoutLookup, IdsToLoad = cropIds, DataKinds = DataKinds.Atoutvert, CropInfoLevels = LookupCropInfoLevels.BaseInfo });
            }

            return shListManager.LoadEntities();
        }

        #endregion

        #region Save

        /// <summary>
        /// Gestion de la sauvegarde
        /// </summary>
        /// <param name="sender">l'expediteur</param>
        /// <param name="e">les arguments de l'evnement</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();

            // Only the current item is sent to the service, hence a capacity of one.
            FertiCeilingCollection fertilizeSpecificationsToSave = new FertiCeilingCollection(1);
            if (CurrentItems.CurrentItem != null)
            {
                fertilizeSpecificationsToSave.Add(CurrentItems.CurrentItem.Entity);
            }

            // The branches are exclusive: pending deletions take precedence, so no add or update
            // runs in the same save.
            if (DeletedEntities.Count > 0)
            {
                businessResult.Merge(new FertiCeilingDeleteManager(this).TryDeleteEntities());
            }
            else if (CurrentItems.CurrentItem.IsAdded)
            {
                businessResult.Merge(ServiceModel.ServiceProviderHelper<IInputFertiCeilingService>.Instance.AddFertiCeilings(fertilizeSpecificationsToSave));
            }
            else if (CurrentItems.CurrentItem.IsModified || (CurrentItems.CurrentItem.FertiCeilingCropGroups != null && CurrentItems.CurrentItem.FertiCeilingCropGroups.IsModified))
            {
                // Flags combine by what changed: a modified entity with modified groups gives
                // SelfFertiCeiling | FertiCeilingCropGroups; modified groups alone give just
                // FertiCeilingCropGroups. With neither changed, no service call is made.
                FertiCeilingInfoLevel infoLevel = CurrentItems.CurrentItem.IsModified ? FertiCeilingInfoLevel.SelfFertiCeiling : FertiCeilingInfoLevel.None;

                if (CurrentItems.CurrentItem.FertiCeilingCropGroups != null && CurrentItems.CurrentItem.FertiCeilingCropGroups.IsModified)
                {
                    infoLevel |= FertiCeilingInfoLevel.FertiCeilingCropGroups;
                }

                businessResult.Merge(ServiceModel.ServiceProviderHelper<IInputFertiCeilingService>.Instance.UpdateFertiCeilings(fertilizeSpecificationsToSave, infoLevel));
            }

            // Success is set before CheckBusinessResult reports any errors.
            e.Success = businessResult.IsSuccess;
            CheckBusinessResult(businessResult);
        }
        #endregion

        #region Delete 

        /// allow to delete items in model
        /// <param name="sender">Object which raise the event</param>
        /// <param name="e">Delete request message event args</param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<FertiCeilingView> e)
        {
            // The message is computed by FertiCeilingDeleteManager, the same class that performs
            // the deletion at save time.
            e.Message = new FertiCeilingDeleteManager(this).GetDeleteRequestMessage(false);
        }
        #endregion

        #region Events methodes

        /// <summary>
        /// Méthode appelée lors du clic sur bouton "Selectionner les cultures"
        /// </summary>
        /// <param name="sender">La Vue</param>
        /// <param name="e">Paramètre de l'évènement</param>
        private static void SelectCropIdsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiCeilingModule> e)
        {
            // The handler is static; the module instance is e.EntityView, and all edits target the
            // current group of the current ceiling.
            LookupHelper helper = LookupHelper.CreateHelper(e.EntityView);
            helper.KindId = "LookupCropModal";
            helper.IsMultiSelection = true;
            // Existing crops are passed as preselected keys; a null list opens the dialog without
            // preselection.
            if (e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds != null)
            {
                helper.SelectedKeys = e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds.ToList();
            }

            // Hooking Initialize for this helper lets the module set the crop filter before the
            // dialog loads; it is unhooked after the dialog whatever the result.
            LookupCropModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupCropSelector;

            if (helper.ShowDialog() == DialogResult.OK)
            {
                // An empty confirmed selection clears both the crop ids and the group name.
                if (helper.SelectedKeys.Count == 0)
                {
                    e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds = null;
                    e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.Name = null;
                }
                else
                {
                    List<Guid> cropIds = new List<Guid>(helper.SelectedKeys.Count);
                    StringBuilder cropIdsDesignation = new StringBuilder();
                    // Names follow SelectedKeys order and are joined by ';', so crops named Wheat
                    // and Barley give "Wheat;Barley"; each name is read from
                    // LookupCropDataProvider.
                    foreach (Guid id in helper.SelectedKeys)
                    {
                        cropIds.Add(id);

                        if (cropIdsDesignation.Length > 0)
                        {
                            cropIdsDesignation.Append(';');
                        }

                        LookupCrop crop = e.EntityView.CurrentModule.InstanceFor<LookupCropDataProvider>().GetEntity(id);
                        cropIdsDesignation.Append(crop.Name);
                    }

                    // BeginEdit is called only when a non-empty selection is written.
                    e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.BeginEdit();
                    e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds = cropIds;
                    // The joined names are cut to 70 characters; an 85-character string keeps its
                    // first 70, possibly splitting a name, while Math.Min keeps shorter strings
                    // whole and avoids an out-of-range Substring.
                    e.EntityView.CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.Name = cropIdsDesignation.ToString().Substring(0, Math.Min(cropIdsDesignation.Length, FertiCeilingCropGroupNameMaxLength));
                }
            }

            // Detaching prevents this handler from running for later uses of the same helper.
            LookupCropModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupCropSelector;
        }
        #endregion 

        #region Lookup initilisation

        /// <summary>
        /// Method called when lookup crop selector is initialized
        /// </summary>
        /// <param name="sender">Object which raised the event</param>
        /// <param name="e">Event args</param>
        private void InitializeLookupCropSelector(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // Uses the same crop kind and info level as InitializeLookups' crop request, but loads
            // with lookups.
            e.Params.CropInfoLevels = LookupCropInfoLevels.BaseInfo;
            e.Params.DataKinds = DataKinds.Atoutvert;
            e.Params.LoadingLevel = LoadingLevel.WithLookups;
            // A new list per initialization, so hidden crops reflect the groups as they are now.
            e.Params.NotDisplayedCropIds = new List<Guid>();

            if (CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem.CropIds);
            }

            // Crops used by the other groups are hidden: if group 1 holds {A,B} and group 2 is
            // being edited, A and B are not offered, so this selector does not put a crop into two
            // groups.
            foreach (FertiCeilingCropGroupView item in CurrentItems.CurrentItem.FertiCeilingCropGroups)
            {
                if (item != CurrentItems.CurrentItem.FertiCeilingCropGroups.CurrentItem && item.CropIds != null)
                {
                    foreach (Guid cropId in item.CropIds)
                    {
                        e.Params.NotDisplayedCropIds.Add(cropId);
                    }
                }
            }
        }

        #endregion

    }
}
