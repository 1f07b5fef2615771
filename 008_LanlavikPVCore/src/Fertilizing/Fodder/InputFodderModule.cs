/*
 * Loads, edits and saves fodder entries for the harvest year and first farm in the default filter,
 * through IInputFodderService. The constructor wires the handlers. Choosing a fodder kind copies
 * its N, P, standard yield and fodder code onto the current row. Validation runs
 * FodderRules.CheckFodder. Saving first deletes removed entries, then adds or updates only the
 * current item, merging every service result. LoadData fills the list and also requests the kinds
 * referenced by the loaded rows. FodderFarmSelected switches between write and view rights
 * depending on whether a farm is selected.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.PV.Core.Fertilizing.Fodder.InputFodder;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    public class InputFodderModule : PVModule<Common.Fertilizing.Fodder.Fodder, FodderView>
    {
        private RightType _fodderFarmSelected;
        /// <summary>
        /// Raises PropertyChanged on each set so that bindings to this right refresh, even when the
        /// value is unchanged.
        /// </summary>
        public RightType FodderFarmSelected
        {
            get { return _fodderFarmSelected; }
            set { _fodderFarmSelected = value; RaisePropertyChanged(nameof(FodderFarmSelected)); }
        }

        public InputFodderModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            Manager.SaveExecuted += Manager_SaveExecuted;

            FodderView.FodderViewInstance.SetDefaultValues += FodderViewInstance_SetDefaultValues;

            LookupFodderKindModule.LookupEvents[FodderView.FodderKindIdProperty].Initialize += InputFodderModule_Initialize;

            FodderView.FodderViewInstance.Validating += FodderViewInstance_Validating;

            FodderView.FodderKindIdProperty.Changed += FodderKindIdProperty_Changed;

            DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;

            // Computed once here so the right is correct before the first FilterChanged event
            // re-evaluates it.
            FodderFarmSelected = EvaluateFarmSelected();
        }

        private void FodderKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Fertilizing.Fodder.Fodder, FodderView, Guid> e)
        {
            // GetEntity can return null; the reset below still runs in that case.
            LookupFodderKind fodderKind = this.InstanceFor<LookupFodderKindDataProvider>(LookupFodderKindDataProvider.Description).GetEntity(e.CurrentValue);

            // Reset Values
            CurrentItems.CurrentItem.Surface = null;
            // The resets come before the null check. With an unknown kind, Surface becomes null
            // and code, quantity and dry matter become 0, while N, P and StandardYield keep the
            // previous kind's values.
            CurrentItems.CurrentItem.FodderCodeId = 0;
            CurrentItems.CurrentItem.Quantity = 0;
            CurrentItems.CurrentItem.DryMatter = 0;

            if (fodderKind != null)
            {
                CurrentItems.CurrentItem.N = fodderKind.N;
                CurrentItems.CurrentItem.P = fodderKind.P;
                CurrentItems.CurrentItem.StandardYield = fodderKind.StandardYield;
                CurrentItems.CurrentItem.FodderCodeId = fodderKind.FodderCode;
            }
        }

        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            FodderFarmSelected = EvaluateFarmSelected();
        }

        private void FodderViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Fertilizing.Fodder.Fodder, FodderView> e)
        {
            CheckBusinessResult(FodderRules.CheckFodder(e.EntityView.UpdatingEntity));
        }

        private void InputFodderModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFodderKindFilter> e)
        {
            // Only a Launch trigger raises the loading level to Three; other triggers keep the
            // level already set in the params.
            if (e.CurrentTrigger == InitializeTrigger.Launch)
            {
                e.Params.LoadingLevel = LoadingLevel.Three;
            }

            // Without a current item or any rows, the params are left untouched.
            if (CurrentItems.CurrentItem != null &&
                CurrentItems.FirstOrDefault() != null)// si on a pas d'éléments on bloque le lookup Kind.
            {
                // Load the previously selected item
                e.Params.IdsToLoad = new HashSet<Guid> { CurrentItems.CurrentItem.FodderKindId };
                e.Params.CurrentFodderKindId = CurrentItems.CurrentItem.FodderKindId;

                // Collects the kinds used by every other row. With rows of kinds A, B, B and
                // current kind A, the list is [B, B], because a List keeps duplicates.
                e.Params.AffectedFodderKindIds = new List<Guid>();
                foreach (FodderView item in CurrentItems)
                {
                    if (item.FodderKindId != CurrentItems.CurrentItem.FodderKindId)
                    {
                        // The test reads the view's FodderKindId, but the value added comes from
                        // the underlying entity.
                        e.Params.AffectedFodderKindIds.Add(item.Entity.FodderKindId);
                    }
                }

                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.FodderKindId };
            }
        }

        private void FodderViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Fertilizing.Fodder.Fodder, FodderView> e)
        {
            FodderRules.InitializeDefaultValues(e.NewEntity);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult globalResult = new BusinessResult();

            // All deleted rows go to the service in a single call, by id, before the current item
            // is saved.
            if (DeletedEntities.Any())
            {
                List<Guid> ids = DeletedEntities.Select(fodder => fodder.Id).ToList();
                BusinessResult resultDelete = ServiceProviderHelper<IInputFodderService>.Instance.DeleteFodders(ids);
                globalResult.Merge(resultDelete);
            }

            // Only the current item is sent. Other rows marked added or modified are not saved by
            // this handler.
            if (CurrentItems.CurrentItem != null)
            {
                // Save the selected item
                FodderFilter filter = new FodderFilter
                {
                    LoadingLevel = LoadingLevel.One,
                    HarvestYearId = DefaultFilter.HarvestYearId,
                    FarmId = DefaultFilter.FarmIds.FirstOrDefault()
                };

                // IsAdded is tested first, so a row that is both added and modified goes through
                // AddFodder.
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    globalResult.Merge(ServiceProviderHelper<IInputFodderService>.Instance.AddFodder(filter, CurrentItems.CurrentItem.Entity));
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    globalResult.Merge(ServiceProviderHelper<IInputFodderService>.Instance.UpdateFodder(filter, CurrentItems.CurrentItem.Entity));
                }
            }

            // A failed delete, add or update sets e.Success to false, which tells the manager that
            // the save failed.
            if (!CheckBusinessResult(globalResult))
            {
                e.Success = false;
            }
        }

        public void LoadData()
        {
            BusinessResult<FodderCollection> result;
            BusinessResult resultLoadKind;
            // On construit un Hashset des guids de type d'esp fourrage afin de charger au maximum les lookups affectés
            HashSet<Guid> fodderFetchedKindYears = new HashSet<Guid>();

            FodderFilter filter = new FodderFilter
            {
                LoadingLevel = LoadingLevel.One,
                HarvestYearId = DefaultFilter.HarvestYearId,
                FarmId = DefaultFilter.FarmIds.FirstOrDefault()
            };
            result = ServiceProviderHelper<IInputFodderService>.Instance.LoadFodders(filter);

            if (CheckBusinessResult(result))
            {
                if (result.Value != null)
                {
                    foreach (Common.Fertilizing.Fodder.Fodder fodder in result.Value)
                    {
                        fodderFetchedKindYears.Add(fodder.FodderKindId);
                    }

                    // Skips the kind lookup when no rows were loaded.
                    if (fodderFetchedKindYears.Any())
                    {
                        LookupFodderKindDataProvider provider = this.InstanceFor<LookupFodderKindDataProvider>(LookupFodderKindDataProvider.Description);
                        LookupFodderKindFilter kindFilter = new LookupFodderKindFilter();
                        kindFilter.IdsToLoad = fodderFetchedKindYears;
                        kindFilter.LoadingLevel = LoadingLevel.One;
                        // The returned entities are discarded; only resultLoadKind is checked.
                        provider.GetEntities(kindFilter, out resultLoadKind);
                        if (!CheckBusinessResult(resultLoadKind))
                        {
                            // A kind-load failure is merged into result only after result has
                            // passed its check, so LoadFrom below still runs.
                            result.Merge(resultLoadKind);
                        }
                    }
                }

                // Runs whenever the fodder load passed its check, including when Value is null.
                CurrentEntities.LoadFrom(result.Value);
            }
        }

        private RightType EvaluateFarmSelected()
        {
            // With no farm ids, FirstOrDefault returns Guid.Empty, so the right is View. Any real
            // first farm id gives Write.
            return DefaultFilter.FarmIds.FirstOrDefault() != Guid.Empty ? RightType.Write : RightType.View;
        }
    }
}
