/*
 * Loads, edits and saves PER methanation entries for the farm and harvest year chosen in the
 * default filter, where each row carries an OFAG methanation kind. The constructor wires manager,
 * view, lookup, grid and filter events to private handlers. Three handlers query the methanation
 * kind lookup while excluding the kinds already used by grid rows. When no kind is left, the
 * Append command is disabled, default values are cancelled, or a just-added row is removed. Saving
 * sends pending deletions in one batch, then adds or updates the current row. The write right
 * follows whether a farm is selected.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>
    /// Rows are PERMethanation entities shown through PERMethanationView, and the base class is
    /// created in item save mode.
    /// </summary>
    public class InputPERMethanationModule : PVModule<PERMethanation, InputPERMethanation.PERMethanationView>
    {
        /// <summary>
        /// Right to parameterize the PER methanation
        /// </summary>
        private Lanlavik.Rights.RightType _pERMethanationFarmSelected;
        /// <summary>
        /// Write when the default filter's first farm id is not Guid.Empty, otherwise Read. The
        /// setter raises PropertyChanged so that listeners re-read the right after each filter
        /// change.
        /// </summary>
        public Lanlavik.Rights.RightType PERMethanationFarmSelected
        {
            get => _pERMethanationFarmSelected;
            set
            {
                _pERMethanationFarmSelected = value;
                RaisePropertyChanged(nameof(PERMethanationFarmSelected));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputPERMethanationModule"/> class.
        /// </summary>
        public InputPERMethanationModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Manager events subscribing
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            // Deletions and the current row's add or update are written to the service here, after
            // the manager's own save has run.
            Manager.SaveExecuted += Manager_SaveExecuted;

            // View events subscribing
            InputPERMethanation.PERMethanationView.PERMethanationViewInstance.SetDefaultValues += PERMethanationViewInstance_SetDefaultValues;
            // Rule checks for an edited entity are delegated to MethanationRules through this
            // handler.
            InputPERMethanation.PERMethanationView.PERMethanationViewInstance.Validating += PERMethanationViewInstance_Validating;

            // Lookup events subscribing
            LookupOFAGMethanationKindModule.LookupEvents[InputPERMethanation.PERMethanationView.OFAGMethanationKindIdProperty].Initialize += InputPERMethanationModule_Initialize;

            // CurrentItems events subscribing
            CurrentItemsProperty.AddItem += CurrentItemsProperty_AddItem;

            // Settings events subscribing
            DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;

            // initial values
            PERMethanationFarmSelected = EvaluateFarmSelected();
        }

        /// <summary>
        /// The used-kind set leaves out the current row's own kind. Example: rows use A and B and
        /// the new row defaults to C, so the set is {A, B}. A lookup that still returns C is not
        /// empty, and the row is kept. A row with no kind adds Guid.Empty to the set through
        /// GetValueOrDefault.
        /// </summary>
        private void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<InputPERMethanation.PERMethanationView> e)
        {
            #region Filter the lookup

            // Instantiate the LookupModule
            LookupOFAGMethanationKindDataProvider lLookupOFAGMethanationKind = InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description);

            // Lookup Filter
            LookupOFAGMethanationKindFilter lLookupFilter = new LookupOFAGMethanationKindFilter();
            // Minimal loading is enough because only the count of remaining kinds matters here.
            lLookupFilter.LoadingLevel = LoadingLevel.Minimal;

            // Filter the lookup to the only OFAGMethanationKind that are not already in a PERMethanation.
            lLookupFilter.UsedOFAGMethanationKindIds = CurrentItems.Select(x => x.OFAGMethanationKindId.GetValueOrDefault())
                .Where(x => x != CurrentItems.CurrentItem.Entity.OFAGMethanationKindId)
                .ToHashSet();

            IEnumerable<LookupOFAGMethanationKind> lLookupOFAGMethanationKinds = lLookupOFAGMethanationKind.GetEntities(lLookupFilter, out BusinessResult lBusinessResult);
            // The boolean result is not used. Reporting the errors is the only effect, and the
            // empty-check below still runs.
            CheckBusinessResult(lBusinessResult);

            #endregion Filter the lookup

            #region Remove item of the grid if no methanation kind is available

            // Only an empty, non-null result drops the row. A null result leaves the new row in
            // place.
            if (lLookupOFAGMethanationKinds != null && !lLookupOFAGMethanationKinds.Any())
            {
                // No methanation kind left, the new item is not kept
                e.Handled = true;

                // "Removal" of the item in the grid
                e.ListView.RemoveCurrentItem();
                // Setting Handled tells the caller not to keep the item. The refresh makes the
                // grid show the row as gone.
                e.ListView.Refresh();
            }

            #endregion Remove item of the grid if no methanation kind is available
        }

        /// <summary>
        /// Only a UIDelegateCommand named "AppendCommand" is inspected, and every other command
        /// passes through unchanged. Unlike the AddItem handler, the used set here includes every
        /// row's kind, because no new row exists yet.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // verify if it is the Append command which is being executed
            if (e.Command is UIDelegateCommand && ((UIDelegateCommand)e.Command).CommandName == "AppendCommand")
            {
                // Instantiate the LookupModule
                LookupOFAGMethanationKindDataProvider lLookupOFAGMethanationKind = InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description);

                // Lookup Filter
                LookupOFAGMethanationKindFilter lLookupFilter = new LookupOFAGMethanationKindFilter();
                lLookupFilter.LoadingLevel = LoadingLevel.Minimal;

                // Filter the lookup to the only OFAGMethanationKind that are not already in a PERMethanation.
                lLookupFilter.UsedOFAGMethanationKindIds = CurrentItems.Select(x => x.OFAGMethanationKindId.GetValueOrDefault()).ToHashSet();

                IEnumerable<LookupOFAGMethanationKind> lLookupOFAGMethanationKinds = lLookupOFAGMethanationKind.GetEntities(lLookupFilter, out BusinessResult lBusinessResult);
                CheckBusinessResult(lBusinessResult);

                // Disabling Append here stops the user from creating a row that could have no free
                // methanation kind.
                if (lLookupOFAGMethanationKinds != null && !lLookupOFAGMethanationKinds.Any())
                {
                    // PreviewCommand canceled
                    // It cannot execute, so we won't enter in append mode
                    e.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// With at least one row, the lookup filter excludes every kind already in the grid. With
        /// no rows, the filter's used-id set is left as the lookup provided it.
        /// </summary>
        private void InputPERMethanationModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOFAGMethanationKindFilter> e)
        {
            if (CurrentItems?.FirstOrDefault() != null)
            {
                // in the lookup select element that are not in the grid yet.
                // gets values set for yet added PERMethanations
                e.Params.UsedOFAGMethanationKindIds = CurrentItems.Select(x => x.OFAGMethanationKindId.GetValueOrDefault()).ToHashSet();
            }
        }

        /// <summary>
        /// Picking or clearing a farm in the default filter switches the right between Write and
        /// Read.
        /// </summary>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // update rights to match the selection
            PERMethanationFarmSelected = EvaluateFarmSelected();
        }

        private void PERMethanationViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PERMethanation, InputPERMethanation.PERMethanationView> e)
        {
            // Validation
            MethanationRules.CheckPERMethanation(e.EntityView.UpdatingEntity, e.BusinessResult);
        }

        /// <summary>
        /// Fills a new entity with the first free methanation kind, the first selected farm and the
        /// filter's harvest year.
        /// </summary>
        private void PERMethanationViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PERMethanation, InputPERMethanation.PERMethanationView> e)
        {
            // Instantiate the LookupModule
            LookupOFAGMethanationKindDataProvider lLookupOFAGMethanationKind = InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description);

            // Lookup Filter
            LookupOFAGMethanationKindFilter lLookupFilter = new LookupOFAGMethanationKindFilter();
            lLookupFilter.LoadingLevel = LoadingLevel.Minimal;

            // Filter the lookup to the only OFAGMethanationKind that are not already in a PERMethanation.
            lLookupFilter.UsedOFAGMethanationKindIds = CurrentItems.Select(x => x.OFAGMethanationKindId.GetValueOrDefault()).ToHashSet();

            IEnumerable<LookupOFAGMethanationKind> lLookupOFAGMethanationKinds = lLookupOFAGMethanationKind.GetEntities(lLookupFilter, out BusinessResult lBusinessResult);
            CheckBusinessResult(lBusinessResult);

            // Setting Handled and returning early means IsRecordable is not set for an entity that
            // got no defaults.
            if (!lLookupOFAGMethanationKinds.Any())
            {
                // No more "methanation kind" available => cancel default values.
                e.Handled = true;
                return;
            }

            // The lookup's own ordering decides which free kind becomes the default.
            LookupOFAGMethanationKind lFirstLookupOFAGMethanationKind = lLookupOFAGMethanationKinds.First();

            // Initialise default values for new entity
            MethanationRules.InitializePERDefaultValues(e.NewEntity,
                                                        DefaultFilter.FarmIds.First(),
                                                        DefaultFilter.HarvestYearId,
                                                        lFirstLookupOFAGMethanationKind);

            // Marked as recordable only after MethanationRules has filled in its defaults.
            e.IsRecordable = true;
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // A single result collects the delete, add and update outcomes so they are checked
            // together at the end.
            BusinessResult lBusinessResult = new BusinessResult();

            // Delete items
            if (DeletedEntities.Any())
            {
                // Ids of every entity removed from the grid since the last save are collected for
                // one service call.
                List<System.Guid> lPERMethanationsToDeleteIds = DeletedEntities.Select(pERMethanation => pERMethanation.Id).ToList();

                BusinessResult lRemovalBusinessResult = ServiceProviderHelper<IInputPERMethanationService>.Instance.DeletePERMethanations(lPERMethanationsToDeleteIds);

                lBusinessResult.Merge(lRemovalBusinessResult);
            }

            // Only the current row is persisted here. With no current row, only deletions are
            // sent.
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    // The add result is merged with the delete result, so delete errors are
                    // kept when the current row is also added or updated.
                    lBusinessResult.Merge(ServiceProviderHelper<IInputPERMethanationService>.Instance.AddPERMethanation(CurrentItems.CurrentItem.Entity));
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    // Added takes precedence, so a row that is both added and modified is sent
                    // once, through AddPERMethanation.
                    lBusinessResult.Merge(ServiceProviderHelper<IInputPERMethanationService>.Instance.UpdatePERMethanation(CurrentItems.CurrentItem.Entity));
                }
            }

            // A failed check marks the save as unsuccessful through e.Success. Deletions already
            // sent are not undone.
            if (!CheckBusinessResult(lBusinessResult)) { e.Success = false; }
        }
        /// <summary>
        /// Called from the form's LoadData override.
        /// </summary>
        public void LoadData()
        {
            #region Units

            // Load all units before load the PERMethanation 
            LookupUnitDataProvider lLookupUnitModule = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            LookupUnitFilter lUnitFilter = new LookupUnitFilter();
            lUnitFilter.LoadingLevel = LoadingLevel.Minimal;

            // The unit lookup is requested before the entries query. Its entities are not kept
            // here, and only its business result is checked.
            lLookupUnitModule.GetEntities(lUnitFilter, out BusinessResult lBusinessResult);
            CheckBusinessResult(lBusinessResult);

            #endregion Units

            // Only the first selected farm is used. With no farm selected, FirstOrDefault yields
            // Guid.Empty.
            PERMethanationFilter lPERMethanationFilter = new PERMethanationFilter
            {
                HarvestYearId = DefaultFilter.HarvestYearId,
                FarmId = DefaultFilter.FarmIds.FirstOrDefault()
            };

            BusinessResult<List<PERMethanation>> lPERMethanationListBusinessResult = ServiceProviderHelper<IInputPERMethanationService>.Instance.LoadPERMethanations(lPERMethanationFilter);

            if (CheckBusinessResult(lPERMethanationListBusinessResult))
            {
                // The grid entities are replaced only when the load succeeds. On failure they are
                // not reloaded.
                CurrentEntities.LoadFrom(lPERMethanationListBusinessResult.Value);
            }
        }

        private RightType EvaluateFarmSelected()
        {
            // Example: FarmIds empty gives Guid.Empty and so Read. FarmIds holding one real farm
            // id gives Write.
            RightType lFarmSelected = DefaultFilter.FarmIds.FirstOrDefault() != Guid.Empty ? RightType.Write : RightType.Read;
            return lFarmSelected;
        }
    }
}
