/*
 * Edits rootstocks in item-save mode: it loads rootstocks from the input rootstock service, saves
 * deletions, additions and updates when the manager runs a save, and feeds the national-id and
 * name lookups. The constructor hooks the save, delete-message and default-value events, and the
 * national-id change events shared by all rootstock views. When a national id is picked, an empty
 * name is filled in from the lookup data provider. Before the current entities are filled,
 * LoadData preloads the lookup entries for every referenced national id, so the data provider
 * already holds them when a national id is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Rootstock.InputRootstock;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Rootstock
{
    /// <summary>
    /// Module based on CurrentEntitiesProperty&lt;Rootstocks&gt; property
    /// </summary>
    public class InputRootstockModule : PVModule<Common.List.Rootstock.Rootstock, RootstockView>
    {
        #region Fields

        /// <summary>
        /// Ids of already existing items whose national id was changed in this module; the set is
        /// created on the first such change.
        /// </summary>
        private HashSet<Guid> _nationalIdsAssociationChange;

        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public InputRootstockModule()
            : base
            (
                UIListModuleOptions.ItemSaveMode,
                UIModuleBaseOptions.ValidationScopeStable
            )
        {
            // Sets the current instance the owner of static events
            RootstockView.RootstockViewInstance.SetDefaultValues += RootstockViewInstance_SetDefaultValues;
            // Saving runs in this handler: deletions first, then the add or update of the current
            // item, with the outcome reported through e.Success.
            Manager.SaveExecuted += Manager_SaveExecuted;

            // Supplies the confirmation text shown before items are deleted.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            // Init of the Lookup data provider
            LookupRootstockModule.LookupEvents[RootstockView.NationalIdProperty].Initialize += InputRootstockModule_Initialize;
            // The national-id lookup and the name lookup share one initializer, so both get the
            // same loading parameters.
            LookupRootstockReferentialModule.LookupEvents[RootstockView.NameProperty].Initialize += InputRootstockModule_Initialize;
            RootstockView.NationalIdProperty.Changing += NationalIdProperty_Changing;
            RootstockView.NationalIdProperty.Changed += NationalIdProperty_Changed;
        }

        /// <summary>
        /// Initializes Entity default values
        /// </summary>
        private void RootstockViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Rootstock.Rootstock, RootstockView> e)
        {
            // Each new rootstock view starts with the shared rule defaults, the same defaults
            // AddUserDataEntity in the lookup module applies.
            RootstockRule.InitializeDefaultValues(e.NewEntity);
        }

        #endregion

        #region Manager Events

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Collects violations from every step so that one check at the end decides the save
            // result.
            BusinessResult businessResult = new BusinessResult();

            // Deletion
            if (DeletedEntities.Count > 0)
            {
                RootstockDeleteManager rootstocksDeleteManager = new RootstockDeleteManager(this);
                // The out parameter replaces the empty result, so deletion violations are kept and
                // later add or update results are merged into them.
                rootstocksDeleteManager.TryDeleteEntities(out businessResult);
            }

            // Creation / Update
            if (CurrentItems.CurrentItem != null)
            {
                // Only the current item is sent, wrapped in a one-element collection as the
                // service expects.
                Common.List.Rootstock.RootstockCollection rootstockCollection = new Common.List.Rootstock.RootstockCollection
                {
                    CurrentItems.CurrentItem.Entity
                };

                bool isAddMode = CurrentItems.CurrentItem.IsAdded;

                // A newly added item is always sent to AddRootstocks; an existing item goes to
                // UpdateRootstocks only if it was modified, and an unchanged one is not sent.
                if (isAddMode)
                    businessResult.Merge(ServiceProviderHelper<IInputRootstockService>.Instance.AddRootstocks(rootstockCollection));
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    businessResult.Merge(ServiceProviderHelper<IInputRootstockService>.Instance.UpdateRootstocks(rootstockCollection));
                }
            }
            // Violations are pushed onto the current item, when there is one, so the form shows them on its fields.
            if (businessResult.HasViolations())
            {
                if (CurrentItems.CurrentItem != null)
                    CurrentItems.CurrentItem.CheckBusinessResult(businessResult);
                else
                    CheckBusinessResult(businessResult);
            }

            // A violation from any step, including deletion, makes the save fail.
            e.Success = !businessResult.HasViolations();
        }

        #endregion

        #region CurrentItemsProperty events

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<RootstockView> e)
        {
            RootstockDeleteManager rootstocksDeleteManager = new RootstockDeleteManager(this);

            // The false argument is passed through to the delete manager, which builds the
            // message.
            e.Message = rootstocksDeleteManager.GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// If entityview name is empty and National Id has value, refresh it from Lookup 
        /// </summary>
        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Rootstock.Rootstock, RootstockView, Guid?> e)
        {
            if (e.CurrentValue.HasValue)
            {
                // The lookup entry must already be in the data provider, for example preloaded by
                // LoadData; a null result leaves the name untouched.
                var lookupEntity = InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
                // A name the user has already typed is never overwritten.
                if (lookupEntity != null && string.IsNullOrEmpty(e.EntityView.Name))
                    e.EntityView.Name = lookupEntity.Name;
            }
        }

        /// <summary>
        /// If not adding mode, records the current item whose national id changes
        /// </summary>
        private void NationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Rootstock.Rootstock, RootstockView, Guid?> e)
        {
            // Items still being added are skipped, so only changes to existing records are
            // tracked.
            if (!CurrentItems.CurrentItem.IsAdding)
            {
                if (_nationalIdsAssociationChange == null)
                    _nationalIdsAssociationChange = new HashSet<Guid>();
                // The set keeps each item id once, however many times its national id changes.
                _nationalIdsAssociationChange.Add(CurrentItems.CurrentItem.Id);
            }
        }
        #endregion

        #region Lookup events

        /// <summary>
        /// Initializes Parameters for lookup entity Root Stock
        /// </summary>
        private void InputRootstockModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupRootstockFilter> e)
        {
            // Lookups read database data only and never create user data from referential entries.
            e.Params.DataKinds = DataKinds.FromDB;
            e.Params.CanCreateUserDataFromReferential = false;

            if (e.FilterParams != null)
            {
                // With filter criteria present, only the matching items are loaded, using the
                // criteria's text as the filter value.
                e.Params.LoadingLevel = LoadingLevel.SelectedItems;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Begin)
            {
                // When the lookup starts without a filter, everything is loaded and the current
                // national id, if set, is preselected.
                e.Params.LoadingLevel = LoadingLevel.AllFromDB;
                e.Params.SelectedKeys = new HashSet<Guid>();

                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.NationalId))
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.NationalId.Value);
            }

            // Filtering depends on the current item and its national id; with no current item this
            // flag is left unset.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NationalId);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads all existing rootstocks
        /// </summary>
        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            RootstockFilter filter = new RootstockFilter
            {
                DefaultFilterSettings = defaultFilterSettings,
                RespectThreshold = false
            };
            // RespectThreshold is false, so the load is meant to fetch all matching rootstocks.
            BusinessResult<RootstockCollection> getResult = ServiceProviderHelper<IInputRootstockService>.Instance.LoadRootstocks(filter, null);
            CheckBusinessResult(getResult);

            if (getResult.Value != null)
            {
                // Duplicate national ids collapse in the set, so rows with A, A and B load lookup
                // entries A and B once.
                HashSet<Guid> idsToLoad = new HashSet<Guid>(getResult.Value.Where(item => item.NationalId.HasValue).Select(item => item.NationalId.Value));
                if (idsToLoad.Count > 0)
                {
                    LookupRootstockFilter params2 = new LookupRootstockFilter();
                    params2.IdsToLoad = idsToLoad;
                    params2.LoadingLevel = LoadingLevel.AllRequested;
                    params2.DataKinds = DataKinds.FromDB;

                    // Preloads the lookup entries by id so the national-id lookup can resolve them
                    // later without another query.
                    InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).InitEntities(params2, out BusinessResult lookupRootstockBusinessResult);
                    CheckBusinessResult(lookupRootstockBusinessResult);
                }
            }

            // Lookup preload violations are reported but do not block this; only violations from
            // the rootstock load leave the current entities unchanged.
            if (!getResult.HasViolations())
                CurrentEntities.LoadFrom(getResult.Value);
        }

        #endregion
    }
}
