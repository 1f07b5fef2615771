/*
 * Drives the operation lookup. It loads operations from LookupOperationDataProvider using the
 * module's filter parameters, resolves keys and display text, and turns a referential operation
 * into a saved user operation when one is picked. Adding a new operation goes through the footer
 * notifier. Listeners are asked first at lookup-grid level, and then a modal input form is shown.
 * When a saved operation comes back, the provider's queries are invalidated and listeners are told
 * again at input-grid level with the new id. Sort columns are restored from the saved format state
 * whenever the manager loads it.
 */
namespace Lanlavik.PV.Core.List.Operation
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Rights;

    public class LookupOperationModule : LookupReferentialModule<LookupOperationModule, LookupOperation, LookupOperationView, System.Guid, LookupOperationFilter>
    {
        /// <summary>
        /// Sort columns rebuilt from the saved format state; passed by reference so the helper can
        /// replace the list itself.
        /// </summary>
        private List<SortedColumn> _sortColumns;

        #region Constructors

        public LookupOperationModule()
        {
            // Subscribing here means saved sort settings are applied each time the manager raises
            // LoadFormatState for this module.
            this.Manager.LoadFormatState += this.Manager_LoadFormatState;
        }

        /// <summary>
        /// When Load FormatState event is trigered
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">FormatState Arguments</param>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult businessResult = null;
            // The helper receives both the list and the result by reference; any violations it
            // reports are raised as an exception rather than ignored.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref this._sortColumns, ref businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        #endregion

        #region Module Command properties

        public Windows.Input.ViewCommand AddOperationCommand
        {
            get
            {
                // Backed by AddOperationCommandProperty, whose handler runs the add flow below.
                return this.GetValue(AddOperationCommandProperty);
            }
        }

        #endregion

        #region "Module Command Methods"

        /// <summary>
        /// Registers the command under the name AddOperationCommand and binds its execution to
        /// AddOperationCommandProperty_Execute; being static, one registration serves every module
        /// instance.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<Lanlavik.PV.Common.List.Operation.LookupOperation, Lanlavik.PV.Common.List.Operation.LookupOperationFilter>>.ViewCommandProperty<Lanlavik.PV.Core.List.Operation.LookupOperationModule> AddOperationCommandProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<Lanlavik.PV.Common.List.Operation.LookupOperation, Lanlavik.PV.Common.List.Operation.LookupOperationFilter>>.ViewCommandProperty<Lanlavik.PV.Core.List.Operation.LookupOperationModule>(
                "AddOperationCommand",
                new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<Lanlavik.PV.Core.List.Operation.LookupOperationModule>>(AddOperationCommandProperty_Execute));

        private static void AddOperationCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<LookupOperationModule> e)
        {
            // The first notification runs at lookup-grid level, so listeners can veto the add
            // through CancelAdd before any form opens.
            var eventArgs = new OperationFooterNotifierEventArgs();
            eventArgs.NotifierLevel = FooterNotifierLevel.LookupGridView;
            e.EntityView.InstanceFor(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notify(eventArgs);
            if (!eventArgs.CancelAdd)
            {
                // A separate input module prepares the new operation from the notifier arguments,
                // and the detail control binds to that module's CurrentItems.
                var inputOperationModule = new InputOperationModule();
                inputOperationModule.AddOperation(eventArgs);

                var inputOperationForm = new InputOperationDetailControl();
                inputOperationForm.DataContext = inputOperationModule.CurrentItems;

                // The dialog title comes from application resources by key.
                var form = new Lanlavik.PV.Common.UIModalForm(inputOperationModule, inputOperationForm, ApplicationResources.Instance.GetString("Core.List.Operation.InputOperationForm.NewOperationTitle"));

                // Only a dialog closed with OK, with a current item whose Guid is non-empty,
                // counts as a saved operation; a cancel or an unsaved item ends the flow with no
                // second notification.
                if (form.ShowDialog() == Lanlavik.Windows.DialogResult.OK && inputOperationModule.CurrentItems.CurrentItem != null
                    && inputOperationModule.CurrentItems.CurrentItem.Id != System.Guid.Empty)
                {
                    // The same arguments object is reused, now tagged at input-grid level and
                    // carrying the new id, so listeners know which operation was added.
                    eventArgs.NotifierLevel = FooterNotifierLevel.InputGridView;
                    eventArgs.AddedEntityId = inputOperationModule.CurrentItems.CurrentItem.Id;
                    
                    // Invalidating before notifying lets the lookup reload and include the new
                    // operation before listeners react.
                    e.EntityView.InstanceFor(LookupOperationDataProvider.Description).InvalidateAllQueries();
                    e.EntityView.InstanceFor(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notify(eventArgs);
                }                
            }
        }

        /// <summary>
        /// Gives Writing only when the notifier sets CanExecute and function "33" exists with
        /// Writing rights; every other case, including a missing function, gives None.
        /// </summary>
        public Rights.RightType CanAddOverrideRightType
        {
            get
            {
                var eventArgs = new OperationFooterNotifierEventArgs();
                eventArgs.NotifierLevel = FooterNotifierLevel.LookupGridView;
                this.InstanceFor(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notify(eventArgs);
                if (eventArgs.CanExecute)
                {
                    var operationRightFunction = Windows.Rights.FunctionManager.Instance.GetFunction("33");
                    if (operationRightFunction != null && operationRightFunction.RightType == RightType.Writing)
                    {
                        return RightType.Writing;
                    }
                }

                return RightType.None;
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Load entities.
        /// </summary>
        /// <returns>Operation list.</returns>
        protected override IEnumerable<LookupOperation> LoadEntities()
        {
            BusinessResult lookupResult;

            // Filters by the module's current parameters; the provider reports problems through
            // lookupResult, which are raised as an exception below.
            var dataResult = this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntities(this.Params.Entity, out lookupResult);

            if (lookupResult.HasViolations())
            {
                this.ThrowBusinessResult(lookupResult);
            }

            return dataResult;
        }

        protected override string ViewToText(LookupOperationView view)
        {
            // Display text for a selected view is the operation name alone.
            return view.Entity.Name;
        }

        protected override LookupOperation KeyToEntity(System.Guid key)
        {
            // Resolves a single key through the same provider used for loading the list.
            var operation = this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(key);
            return operation;
        }

        /// <summary>
        /// Adds a user operation copied from the referential operation.
        /// </summary>
        /// <param name="referentialEntity">Referential operation.</param>
        /// <param name="businessResult">Business result.</param>
        protected override LookupOperation AddUserDataEntity(LookupOperation referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            List<LookupOperation> operations;
            var order = 0;
            LookupOperation operation = null;

            var operationToInsert = new Common.List.Operation.Operation();
            operations = this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description)
                                  .GetEntities(this.Params.Entity, out businessResult)
                                  .ToList();
            // Sorting by descending Order puts the highest order first, so First() below reads the
            // maximum.
            operations = operations.OrderByDescending(ope => ope.Order).ToList();
            // With exactly one existing operation the new order is 0; otherwise it is one past the
            // highest, or 0 when none exist. Example: orders 1, 5, 3 sort to 5, 3, 1 and give 6.
            if (operations.Count == 1)
            {
                order = 0;
            }
            else
            {
                order = operations.Count > 0 ? operations.First().Order + 1 : 0;
            }

            // Defaults are applied before the copying below, so every field copied from the
            // referential entity overwrites the default for that property.
            new OperationRule().InitializeDefaultValues(
            operationToInsert,
            referentialEntity.OperationKindId,
            order,
            businessResult);

            operationToInsert.Name = referentialEntity.Name;
            operationToInsert.OperationKindId = referentialEntity.OperationKindId;
            // NationalId keeps the link back to the referential operation's id.
            operationToInsert.NationalId = referentialEntity.Id;
            operationToInsert.SurfaceKindId = referentialEntity.SurfaceKindId;
            operationToInsert.ZNTKindId = referentialEntity.ZNTKindId;
            operationToInsert.SPEKindId = referentialEntity.SPEKindId;
            operationToInsert.OperationSupplyKinds = referentialEntity.OperationSupplyKinds;
            operationToInsert.IsHarvestVisible = referentialEntity.IsHarvestVisible;
            operationToInsert.IsDepreciable = referentialEntity.IsDepreciable;
            operationToInsert.DisplayPMG = referentialEntity.DisplayPMG;
            operationToInsert.DisplayTarget = referentialEntity.DisplayTarget;
            operationToInsert.Code = referentialEntity.Code;
            operationToInsert.CodeEventKind = referentialEntity.CodeEventKind;
            operationToInsert.PMGandDensityUnitId = referentialEntity.PMGandDensityUnitId;
            operationToInsert.SiexCode = referentialEntity.SiexCode;
            operationToInsert.FunctionnalRightId = referentialEntity.FunctionnalRightId;

            // Check the SurfaceKindId
            var plotSettings = SettingsManager.GetSettings<PlotSettings>();

            // If the surface kind is not found, the provider is cleared, reloaded with both user
            // and system surfaces, and queried again.
            var surface = this.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntity(operationToInsert.SurfaceKindId);
            if (surface == null)
            {
                this.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).Clear();

                var provider = this.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);
                var surfaceParam = new LookupSurfaceFilter
                {
                    SurfaceKinds = SurfaceKinds.User | SurfaceKinds.System
                };

                surfaceParam.LoadingLevel = Common.LoadingLevel.Simple;

                provider.GetEntities(surfaceParam, out businessResult);

                surface = this.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntity(operationToInsert.SurfaceKindId);
            }

            if (plotSettings != null && surface != null)
            {
                // When the surface is a manure, liquid manure or other SPE kind, or a ZNT surface,
                // and its management flag is 0 in plot settings, the operation is moved to the
                // first plot surface whose kind is User.
                if ((surface.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Manure) && plotSettings.IsSPEManureManaged == 0) ||
                    (surface.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.LiquidManure) && plotSettings.IsSPELiquidManureManaged == 0) ||
                    (surface.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Other) && plotSettings.IsSPEOtherManaged == 0) ||
                    (surface.SurfaceKind == SurfaceKinds.ZNT && plotSettings.IsZNTManaged == 0))
                {
                    var surfaceProvider = this.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);
                    var surfaceParam = new LookupSurfaceFilter { SurfaceKinds = SurfaceKinds.Plot };
                    surfaceParam.LoadingLevel = Common.LoadingLevel.Simple;
                    var plotArea = surfaceProvider.GetEntities(surfaceParam, out businessResult).Cast<LookupSurface>().Where(item => item.SurfaceKind == SurfaceKinds.User).FirstOrDefault();

                    // With no such plot surface the copied surface, SPE and ZNT values stay as
                    // they are.
                    if (plotArea != null)
                    {
                        operationToInsert.SPEKindId = plotArea.Id;
                        operationToInsert.ZNTKindId = null;
                        operationToInsert.SurfaceKindId = plotArea.Id;
                    }
                }
            }

            // Required fields are checked after the surface redirect, so validation sees the final
            // values.
            new OperationRule().CheckRequiredFields(operationToInsert, businessResult);

            if (!businessResult.HasViolations() == true)
            {
                BusinessResult resultCode = null;
                // The service saves the operation and reports in resultCode; on failure those
                // violations are merged into the returned result.
                Lanlavik.ServiceModel.ServiceProviderHelper<IInputOperationService>.Instance.AddOperation(operationToInsert, out resultCode);
                if (!resultCode.HasViolations())
                {
                    // On success the lookup entry becomes a deep copy of the referential operation
                    // with the new id and marked non-referential, and it replaces the referential
                    // entry in the provider.
                    operation = CloneableManager.DeepCopy<LookupOperation>(referentialEntity);
                    operation.Id = operationToInsert.Id;
                    operation.IsReferential = 0;
                    this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).RemoveEntity(referentialEntity.Id);
                    this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).AddEntity(operation);
                }
                else
                {
                    businessResult.Merge(resultCode);
                }
            }

            // Stays null when validation or saving failed; callers then find the reasons in
            // businessResult.
            return operation;
        }

        protected override bool IsReferentialEntity(LookupOperation entity)
        {
            // IsReferential is stored as a short, and only the value 1 marks a referential entry.
            return entity.IsReferential == (short)1;
        }
        #endregion
    }
}
