/*
 * Manages an editable list of targets: it loads them from the input target service, fills in the
 * lookup-linked fields while the user edits, and sends adds, updates and deletions to the service
 * on save. The constructor attaches handlers for save, default values, delete messages, lookup
 * setup and changes to Name and NationalId. The Name and NationalId handlers fill each other in
 * through the lookup target provider, and only when the other field is still empty. Any service or
 * rule violations are passed to ThrowBusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Target.InputTarget;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Target
{
    using Target = Lanlavik.PV.Common.List.Target.Target;

    public class InputTargetModule : PVModule<Target, InputTarget.TargetView>
    {
        private const string SpainCountryCode = "ES";
        private const string ReferentialRightId = "13";

        /// <summary>
        /// Returns Write only when the installed licence country is "ES" and the function with
        /// ReferentialRightId grants Write. A missing context, licence or function, or any other
        /// right, gives Invisible.
        /// </summary>
        public static RightType TargetSiexCodeRightType
        {
            get
            {
                if (ClientContext.Current?.InstalledLicence?.Country == SpainCountryCode)
                {
                    var function = FunctionManager.Instance
                        .GetFunction(ReferentialRightId);

                    if (function?.RightType == RightType.Write)
                    {
                        return RightType.Write;
                    }
                }

                return RightType.Invisible;
            }
        }

        #region Constructors

        public InputTargetModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            Manager.SaveExecuted += this.Manager_SaveExecuted;

            InputTarget.TargetView.TargetViewInstance.SetDefaultValues += this.TargetViewInstance_SetDefaultValues;

            CurrentItemsProperty.DeleteRequestMessage
                += this.CurrentItemsProperty_DeleteRequestMessage;

            // The same initializer serves both the national id lookup and the referential name
            // lookup, so both get identical filter setup.
            LookupTargetModule.LookupEvents[TargetView.NationalIdProperty].Initialize +=
                this.InputTargetModule_Initialize;
            LookupTargetReferentialModule.LookupEvents[TargetView.NameProperty].Initialize +=
                this.InputTargetModule_Initialize;

            TargetView.NationalIdProperty.Changed += this.NationalIdProperty_Changed;
            TargetView.NameProperty.Changed += this.NameProperty_Changed;
        }

        #endregion

        #region Evenements

        /// <summary>
        /// Runs only when no national reference is set yet (null or Guid.Empty) and a non-empty
        /// name was entered. It searches by name at the minimum loading level within the current
        /// target kind; a null kind is sent as 0. On a match it copies the lookup's id and kind
        /// onto the view.
        /// </summary>
        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Target, TargetView, string> e)
        {
            if ((e.EntityView.NationalId == null || Guid.Empty == e.EntityView.NationalId)
                && !string.IsNullOrEmpty(e.CurrentValue))
            {
                var provider = e.EntityView.Module.InstanceFor<LookupTargetDataProvider>(
                    LookupTargetDataProvider.Description);

                var parameters = new LookupTargetFilter
                {
                    LoadingLevel = LoadingLevel.Minimum,
                    FilterValue = e.CurrentValue,
                    CurrentTargetKindId = e.EntityView.TargetKindId.GetValueOrDefault(),
                };

                var lookupTarget = provider.GetEntity(parameters);

                if (lookupTarget != null)
                {
                    e.EntityView.NationalId = lookupTarget.Id;
                    e.EntityView.TargetKindId = lookupTarget.TargetKindId;
                }
            }
        }

        /// <summary>
        /// Runs only when a national id was set while the name is still empty. It fetches the
        /// lookup target by id, then writes its kind and, if the name is still empty, its name to
        /// the list's current item.
        /// </summary>
        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Target, TargetView, Guid?> e)
        {
            if (e.CurrentValue != null && string.IsNullOrEmpty(e.EntityView.Name))
            {
                LookupTarget lookupTarget = this.InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.Description)
                    .GetEntity(e.CurrentValue.Value);

                if (lookupTarget != null)
                {
                    CurrentItems.CurrentItem.TargetKindId = lookupTarget.TargetKindId;

                    if (string.IsNullOrEmpty(CurrentItems.CurrentItem.Name))
                    {
                        CurrentItems.CurrentItem.Name = lookupTarget.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Typed filter text takes priority: its criteria string becomes the filter value at the
        /// FilterNational level. Otherwise, when the lookup is first opened for editing, all
        /// entities are preloaded. The current kind is passed only when it is non-null and
        /// non-zero, and the current national id is marked as selected.
        /// </summary>
        private void InputTargetModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupTargetFilter> e)
        {
            e.Params.DataKinds = DataKinds.Target;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterNational;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.EditInitialized)
            {
                // In edit mode, the lookup should preload all the entities of the current target kind
                e.Params.LoadingLevel = LoadingLevel.PreloadAll; 
                if (CurrentItems.CurrentItem.TargetKindId != null && CurrentItems.CurrentItem.TargetKindId != 0)
                {
                    e.Params.CurrentTargetKindId = CurrentItems.CurrentItem.TargetKindId.Value;
                }

                if (CurrentItems.CurrentItem.NationalId != null)
                {
                    e.Params.SelectedKeys = new HashSet<Guid>
                    {
                        CurrentItems.CurrentItem.NationalId.Value
                    };
                }
            }

            // Whether the lookup filter is enabled is recalculated on every initialization, from
            // the current item and its national id.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(
                 this.CurrentItems.CurrentItem
                 , this.CurrentItems.CurrentItem.NationalId
                 );
            }
        }

        /// <summary>
        /// The result starts empty, so a save with nothing to send reports no violations. Pending
        /// deletions take precedence: when any exist, the current item is neither added nor updated
        /// in the same save.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            if (DeletedEntities.Count > 0)
            {
                new TargetDeleteManager(this).TryDeleteEntities(out result);
            }
            else if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    ServiceProviderHelper<IInputTargetService>.Instance
                        .AddTarget(CurrentItems.CurrentItem.Entity, out result);
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    ServiceProviderHelper<IInputTargetService>.Instance
                        .UpdateTarget(CurrentItems.CurrentItem.Entity, out result);
                }
            }

            // Violations are reported and the save is marked unsuccessful, which leaves e.Success
            // untouched on the success path.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
                e.Success = false;
            }
        }

        /// <summary>
        /// Fills a newly created entity's defaults through TargetRule and reports any violation the
        /// rule records.
        /// </summary>
        public void TargetViewInstance_SetDefaultValues(
            object sender,
            EntityInstancePropertySetDefaultValuesEventArgs<Target, InputTarget.TargetView> e)
        {
            BusinessResult result = new BusinessResult();

            new TargetRule().InitializeTargetDefaultValues(e.NewEntity, result);

            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputTarget.TargetView> e)
        {
            // Builds the confirmation text from TargetDeleteManager with the flag set to false.
            e.Message = new TargetDeleteManager(this).GetDeleteRequestMessage(false);
        } 

        #endregion

        #region Methodes

        /// <summary>
        /// Loads the targets, honouring the default "display only visible in list" setting, then
        /// queries the lookup providers before filling the list. When the service reports
        /// violations, nothing is loaded and the result is reported instead.
        /// </summary>
        public void LoadData()
        {
            BusinessResult result;

            TargetCollection entities = ServiceProviderHelper<IInputTargetService>.Instance
                .LoadTargets(PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList, out result);

            if (!result.HasViolations())
            {
                // A HashSet removes repeated national ids; for example, national ids {A, A, null}
                // give {A}. Null references are skipped.
                HashSet<Guid> idsToLoad = new HashSet<Guid>();
                List<int> targetKindsToLoad = new List<int>();
                foreach (var entity in entities)
                {
                    if (entity.NationalId != null)
                    {
                        idsToLoad.Add(entity.NationalId.Value);
                    }
                    targetKindsToLoad.Add(entity.TargetKindId);
                }

                LookupTargetDataProvider targetProvider = InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.Description);
                // Asks the target lookup at the Full level for only the collected national ids.
                LookupTargetFilter targetFilters = new LookupTargetFilter
                {
                    IdsToLoad = idsToLoad,
                    DataKinds = DataKinds.Target,
                    LoadingLevel = LoadingLevel.Full
                };
                targetProvider.GetEntities(targetFilters, out result);

                LookupTargetKindDataProvider targetKindProvider =
                    InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription);
                // The target kind lookup is queried with PreloadAll, which loads every kind
                // regardless of the loaded targets.
                LookupTargetKindFilter targetKindFilters = new LookupTargetKindFilter
                {
                    LoadingLevel = LoadingLevel.PreloadAll
                };
                targetKindProvider.GetEntities(targetKindFilters, out result);

                // The list is filled only on this branch, after both lookup queries have run.
                CurrentEntities.LoadFrom(entities);
            }
            else
            {
                ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Appends a new item to the list. The save handler sends it through AddTarget when it is
        /// the current item and is flagged as added.
        /// </summary>
        public void AddTarget()
        {
            CurrentItems.Add();
        } 
        #endregion
    }
}
