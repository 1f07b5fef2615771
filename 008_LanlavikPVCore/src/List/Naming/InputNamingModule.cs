/*
 * Edits the list of namings and saves each change through IInputNamingService. The constructor
 * wires the module's events: new entities get NamingRule defaults, deletes get a confirmation
 * message, saves go to Manager_SaveExecuted, and both lookups share one initializer. When a
 * national id is picked, an empty name is filled from it. LoadData loads the namings, then
 * preloads the national entries they refer to into the application-scoped
 * LookupNamingDataProvider, so lookups and NationalIdProperty_Changed can resolve them from its
 * cache. Items are then shown sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Naming
{
    public class InputNamingModule : PVModule<Common.List.Naming.Naming, InputNaming.NamingView>
    {
        public InputNamingModule()
            : base(new UIModuleOption[]
            {
                UIListModuleOptions.ItemSaveMode,
                UIModuleBaseOptions.ValidationScopeStable
            })
        {
            // Every entity added to the list starts from NamingRule's defaults before the user
            // edits it.
            InputNaming.NamingView.NamingViewInstance.SetDefaultValues += (sender, e) => NamingRule.InitializeDefaultValues(e.NewEntity);
            
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            Manager.SaveExecuted += Manager_SaveExecuted;

            // The NationalId lookup and the Name lookup use the same initializer, so both query
            // only referential entries in the same way.
            LookupNamingModule.LookupEvents[InputNaming.NamingView.NationalIdProperty].Initialize += LookupNaming_Initialize;
            LookupNamingReferentialModule.LookupEvents[InputNaming.NamingView.NameProperty].Initialize += LookupNaming_Initialize;

            InputNaming.NamingView.NationalIdProperty.Changed += NationalIdProperty_Changed;
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Starts empty, so a save with nothing deleted and no current item ends with e.Success
            // true.
            BusinessResult businessResult = new BusinessResult();
            if (DeletedEntities.Any())
            {
                NamingDeleteManager deleteManager = new NamingDeleteManager(this);
                // The out parameter replaces the empty result, and the add or update result below
                // is merged into it.
                deleteManager.TryDeleteEntities(out businessResult);
            }
            // Only the current item is sent to the service here, and an added item is never also
            // sent as an update.
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                    businessResult.Merge(ServiceProviderHelper<IInputNamingService>.Instance.Add(CurrentItems.CurrentItem.Entity.Yield()));
                else if (CurrentItems.CurrentItem.IsModified)
                    businessResult.Merge(ServiceProviderHelper<IInputNamingService>.Instance.Update(CurrentItems.CurrentItem.Entity.Yield()));
            }
            // Success is refused only when CheckBusinessResult rejects the result and it also
            // holds violations.
            if (!CheckBusinessResult(businessResult) && businessResult.HasViolations())
            {
                e.Success = false;
                return;
            }

            e.Success = true;
        }

        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Naming.Naming, InputNaming.NamingView, Guid?> e)
        {
            // Clearing the national id leaves the name as it is.
            if (e.CurrentValue != null)
            {
                // Reads the entry cached by LoadData or by a lookup; null means it is not cached,
                // and then nothing changes.
                var naming = InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
                if (naming != null)
                {
                    // A name already typed is kept. For example, picking national entry "X" for a
                    // naming with an empty name sets its Name to "X".
                    if (string.IsNullOrEmpty(e.EntityView.Name))
                        e.EntityView.Name = naming.Name;
                }
            }
        }

        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            var filter = new Common.List.Naming.NamingFilter()
            {
                DefaultFilterSettings = defaultFilterSettings,
                RespectThreshold = false
            };
            BusinessResult<List<Common.List.Naming.Naming>> businessResult = ServiceProviderHelper<IInputNamingService>.Instance.Load(filter);

            var serviceResult = new BusinessResult();
            if (businessResult.IsSuccess && businessResult.Value != null && businessResult.Value.Any())
            {
                var lookupNamingFilter = new Common.List.Naming.LookupNamingFilter();
                // Namings without a NationalId are skipped, and the HashSet removes repeats: three
                // namings sharing one national id give one id to load.
                lookupNamingFilter.IdsToLoad = new HashSet<Guid>(businessResult.Value.Where(naming => naming.NationalId != null).Select(naming => naming.NationalId!.Value));
                lookupNamingFilter.LoadingLevel = LoadingLevel.Lookup;
                lookupNamingFilter.DataKinds = DataKinds.Referential;

                InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription)
                    .InitEntities(lookupNamingFilter, out serviceResult);
            }

            // serviceResult stays empty when the load failed or returned nothing, so this merge
            // then adds no violations.
            businessResult.Merge(serviceResult);
            if(this.CheckBusinessResult(businessResult))
                CurrentEntities.LoadFrom(businessResult.Value.OrderBy(naming => naming.Name).ToList());
        }

        #region Events
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputNaming.NamingView> e)
        {
            var deleteManager = new NamingDeleteManager(this);
            // The message shown before deleting comes from NamingDeleteManager, the same class
            // that performs the delete on save.
            e.Message = deleteManager.GetDeleteRequestMessage(false);
        }
        #endregion

        #region Lookup

        private void LookupNaming_Initialize(object sender, InitializeLookupModuleEventArgs<Common.List.Naming.LookupNamingFilter> e)
        {
            // Both lookups list only referential entries, and selecting one never creates a user
            // copy of it.
            e.Params.DataKinds = DataKinds.Referential;

            e.Params.CanCreateUserDataFromReferential = false;

            if (e.FilterParams != null)
            {
                // Typed search text becomes a QuickSearch on the criteria's text.
                e.Params.LoadingLevel = LoadingLevel.QuickSearch;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                // ExactLookup with the current national id as a selected key lets the provider
                // show that entry even when it is not visible.
                e.Params.LoadingLevel = LoadingLevel.ExactLookup;
                // There may be no current item on load, e.g. with an empty list, so it is checked
                // here before its NationalId is read.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.NationalId != null)
                    e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.NationalId.Value };
            }

            // Runs for every trigger, and only when a current item exists.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NationalId);
        }
        #endregion
    }
}
