/*
 * Edits the list of burying modes and links each one to a national referential entry through
 * NationalId. The constructor wires handlers for save, default values, initialization of the two
 * lookups, delete messages and NationalId changes. LoadData fetches the modes from the service and
 * preloads the national lookup entries they reference. When the user confirms a NationalId change
 * on an existing mode, its Id is recorded, and UpdateFertiData, called by the form on close, sends
 * those ids to FertilizingManager. Saving runs pending deletions first, then the add or update of
 * the current item, and reports the merged result.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Burrying
{
    public class InputBurryingModeModule : PVModule<BurryingMode, BurryingModeView>
    {
        /// <summary>
        /// These are the Ids of existing modes whose national association change the user
        /// confirmed. The set is created on the first confirmation, and a mode changed several
        /// times appears once.
        /// </summary>
        private HashSet<Guid> _nationalIdsAssociationChange;
        public InputBurryingModeModule() : base(Lanlavik.Windows.Data.UIListModuleOptions.ItemSaveMode, Lanlavik.Windows.Data.UIModuleBaseOptions.ValidationScopeStable)
        {
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);

            BurryingModeView.BurryingModeViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<BurryingMode, BurryingModeView>>(BurryingModeViewInstance_SetDefaultValues);

            // Both lookups share one initializer: the referential lookup is keyed on NameProperty
            // and LookupBurryingModeModule on NationalIdProperty.
            LookupBurryingModeReferentialModule.LookupEvents[BurryingModeView.NameProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBurryingModeFilter>>(InputBurryingModeModule_Initialize);
            LookupBurryingModeModule.LookupEvents[BurryingModeView.NationalIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBurryingModeFilter>>(InputBurryingModeModule_Initialize);

            // Gestion des messages de suppression d'un item
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<BurryingModeView>>(CurrentItemsProperty_DeleteRequestMessage);

            // Ajout du code synchrone pour le champ NationalId
            BurryingModeView.NationalIdProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<BurryingMode, BurryingModeView, Guid?>>(NationalIdProperty_Changing);
            BurryingModeView.NationalIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<BurryingMode, BurryingModeView, Guid?>>(NationalIdProperty_Changed);            
            BurryingModeView.NationalIdProperty.IsNullable = false;
        }
        /// <summary>
        /// Both lookups are restricted to national data, and creating user data from the
        /// referential is forbidden. An autocomplete search (FilterParams set) looks up by the
        /// typed criteria. Module initialization loads only the current item's NationalId as a
        /// selected key. Other triggers keep only the common settings and IsFilterEnable.
        /// </summary>
        private void InputBurryingModeModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBurryingModeFilter> e)
        {
            e.Params.DataKinds = Lanlavik.PV.Common.DataKinds.Natioanl;
            e.Params.CanCreateUserDataFromReferential = false;
            if (e.FilterParams != null)
            {
                // quand une recherche est demandée depuis l'autocomplete, la recherche se fait sur ce qui est entré par l'utilisateur.
                e.Params.LoadingLevel = Common.LoadingLevel.FindFirstViewableItemsByCriteria;
                // filtre à utilisé pour la recherche
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.InitializeModuleLookup)
            {
                // settings lors de l'initialisation du module
                e.Params.LoadingLevel = Common.LoadingLevel.LoadWithSelectedKeys;
                // An item without a national id gets an empty key set, so no key is preselected.
                e.Params.SelectedKeys = new HashSet<Guid>();
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.NationalId))
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.NationalId.Value);
                }
            }

            // IsFilterEnable is set for every trigger whenever a current item exists.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NationalId);
            }
        }
        #region Events handlers
        /// <summary>
        /// A confirmation is asked only for items already saved (not IsAdding) and only when
        /// FertilizingManager allows fertilization updates. Yes records the item for the update on
        /// close. No sets CancelValue, so the previous NationalId stays. New items change freely
        /// and are not recorded.
        /// </summary>
        private void NationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<BurryingMode, BurryingModeView, Guid?> e)
        {
            BusinessResult result = new BusinessResult();
            if (!CurrentItems.CurrentItem.IsAdding)
            {
                if (Fertilizing.FertilizingManager.CanManageUpdateFertiData())
                {
                    if (DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.List.Burrying.Message.ConfirmModifyNationalBurryingModeWarning"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                    {
                        if (this._nationalIdsAssociationChange == null)
                            this._nationalIdsAssociationChange = new HashSet<Guid>();
                        // This records the burying mode's own Id, not the new national id, because
                        // UpdateFertiData passes these as BuryingModeIds.
                        this._nationalIdsAssociationChange.Add(CurrentItems.CurrentItem.Id);
                    }
                    else
                    {
                        e.CancelValue = true;
                    }
                }
            }

            this.CheckBusinessResult(result);
        }

        /// <summary>
        /// When a national entry is picked, its Name is copied only if the item's Name is empty, so
        /// a name the user typed is kept. The entry comes from LookupBurryingModeDataProvider,
        /// which LoadData fills for the national ids already in use.
        /// </summary>
        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<BurryingMode, BurryingModeView, Guid?> e)
        {
            if (e.CurrentValue.HasValue)
            {
                if (e.CurrentValue.HasValue)
                {
                    LookupBurryingMode selectedLookupBurryingMode = InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
                    if (selectedLookupBurryingMode != null && string.IsNullOrEmpty(e.EntityView.Name))
                        e.EntityView.Name = selectedLookupBurryingMode.Name;
                }
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<BurryingModeView> e)
        {
            BurryingModeDeleteManager deleteManager = new BurryingModeDeleteManager(this);
            // The delete manager builds the confirmation text from this module's state.
            e.Message = deleteManager.GetDeleteRequestMessage();
        }

        /// <summary>
        /// Permet de Réinitialiser les valeurs au chargement d'une création
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BurryingModeViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<BurryingMode, BurryingModeView> e)
        {
            BusinessResult result = new BusinessResult();
            BurryingModeRule rule = new BurryingModeRule();
            // The rule fills e.NewEntity directly. Any violation it reports is raised against the
            // module, not against an item.
            rule.InitializeBurryingModeDefaultValues(e.NewEntity, result);
            if (result.HasViolations())
                this.ThrowBusinessResult(result);
        }

        /// <summary>
        /// Deletions run first and then the add or update of the current item; the deletions'
        /// result is merged into the add's or update's.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();
            BusinessResult deleteResult = new BusinessResult();
            // Deletion is attempted only when entities are pending removal; otherwise deleteResult
            // stays empty.
            if (this.DeletedEntities.Count > 0)
            {
                BurryingModeDeleteManager deleteManager = new BurryingModeDeleteManager(this);
                deleteManager.TryDeleteEntities(out deleteResult);
            }

            if (this.CurrentItems.CurrentItem != null)
            {
                // Only one of add or update runs. An unchanged current item calls neither, and
                // result stays empty.
                if (this.CurrentItems.CurrentItem.IsAdded)
                    ServiceProviderHelper<IInputBurryingModeService>.Instance.AddBurryingMode(this.CurrentItems.CurrentItem.Entity, out result);
                else if (this.CurrentItems.CurrentItem.IsModified)
                    ServiceProviderHelper<IInputBurryingModeService>.Instance.UpdateBurryingMode(this.CurrentItems.CurrentItem.Entity, out result);
            }
            result.Merge(deleteResult);

            if (result.HasViolations())
            {
                // Violations are attached to the current item when there is one, otherwise to the
                // module.
                if (this.CurrentItems.CurrentItem != null)
                    this.CurrentItems.CurrentItem.ThrowBusinessResult(result);
                else
                    this.ThrowBusinessResult(result);
            }

            // Only FunctionalError-level violations fail the save. A result holding only
            // lower-level violations is still reported above, but Success stays true.
            e.Success = !result.HasViolations(BusinessViolationLevel.FunctionalError);
        }
        #endregion

        #region public Methodes

        /// <summary>
        /// Loads every burying mode, then makes the national entries they point to available to the
        /// lookups before filling CurrentEntities.
        /// </summary>
        public void LoadData()
        {
            HashSet<Guid> ids = new HashSet<Guid>();
            BusinessResult result, resultLookup;

            BurryingModeFilter BurryingModeFilter = new BurryingModeFilter();
            BurryingModeFilter.DefaultFilterSettings = Common.PVContextManager.DefaultFilterSettings;
            BurryingModeFilter.RespectThreshold = false;

            BurryingModeCollection burryingModes = ServiceProviderHelper<IInputBurryingModeService>.Instance.LoadBurryingModes(BurryingModeFilter, out result);
            if (burryingModes != null)
            {
                foreach (var burryingMode in burryingModes)
                {
                    // Modes without a NationalId are skipped, and the set removes shared ids. For
                    // example, three modes pointing to two national entries give two ids.
                    if (!burryingMode.NationalId.IsNullOrEmpty())
                        ids.Add(burryingMode.NationalId.Value);
                }
                if (ids.Count > 0)
                {
                    LookupBurryingModeFilter tmp = new Common.List.Burrying.LookupBurryingModeFilter();
                    tmp.IdsToLoad = ids;
                    tmp.LoadingLevel = Common.LoadingLevel.FromIds;
                    tmp.DataKinds = Common.DataKinds.Natioanl;
                    // A single FromIds call loads exactly those national entries into the lookup
                    // provider. Its result is merged with the service result.
                    InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).InitEntities(tmp, out resultLookup);
                    result.Merge(resultLookup);
                }
            }

            // Any violation from the service or the lookup preload leaves CurrentEntities
            // untouched and raises the merged result.
            if (!result.HasViolations())
            {
                this.CurrentEntities.LoadFrom(burryingModes);
            }
            else
                ThrowBusinessResult(result);
        }

        public void UpdateFertiData()
        {
            BusinessResult msg = new BusinessResult();
            // With no recorded change, no update is sent and only the empty result is checked.
            if (!EnumerableHelper.IsNullOrEmpty(_nationalIdsAssociationChange))
            {
                // The ids are copied into a new list and sent as BuryingModeIds with IsSyncContext
                // false; any messages are collected in msg.
                Fertilizing.FertilizingManager.UpdateFertiData(
                     new Common.Fertilizing.UpdateFertiDataParams()
                {
                    IsSyncContext = false,
                    BuryingModeIds = new List<Guid>(_nationalIdsAssociationChange)
                }, true, msg);
            }
            CheckBusinessResult(msg);
        }
        #endregion
    }
}
