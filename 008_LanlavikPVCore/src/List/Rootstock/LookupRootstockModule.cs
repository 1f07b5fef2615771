/*
 * Lookup for rootstocks that mixes referential entries and user-data entries, all read from the
 * shared lookup data provider. When a referential entry is turned into user data, a matching
 * rootstock with its aspect is created through the input rootstock service, and the provider's
 * entry is swapped for the new one. The add command asks listeners through a footer notifier
 * whether adding is allowed. It then opens a modal form backed by a new InputRootstockModule and
 * notifies the listeners again with the created id. The same notifier, together with a function's
 * right type, decides the override right exposed to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.List.Rootstock.InputRootstock;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Rootstock
{
    /// <summary>
    /// Referential Lookup Module of Rootstock
    /// </summary>
    public class LookupRootstockModule : LookupReferentialModule<LookupRootstockModule, Common.List.Rootstock.LookupRootstock, LookupRootstockView, Guid, LookupRootstockFilter>
    {
        /// <summary>
        /// Sort columns taken from the saved format state when it is loaded.
        /// </summary>
        private List<SortedColumn> _sortColumns;
        #region Constructor and Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public LookupRootstockModule()
        {
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult businessResult = null;
            // Applies the saved sort state to the sort columns, passing a result that the helper
            // may fill.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            // Violations raised while applying the format state are thrown, not just reported.
            if (businessResult.HasViolations())
                ThrowBusinessResult(businessResult);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets a command to add a rootstock
        /// </summary>
        public ViewCommand AddRootstockCommand
        {
            get { return GetValue<ViewCommand>(AddRootstockCommandProperty); }
        }

        /// <summary>
        /// Static command property bound to AddRootstockCommand and run by
        /// AddRootstockCommandProperty_Execute.
        /// </summary>
        public static readonly ViewBase<UILookupModuleEntity<Common.List.Rootstock.LookupRootstock, LookupRootstockFilter>>.ViewCommandProperty<LookupRootstockModule> AddRootstockCommandProperty = new ViewBase<UILookupModuleEntity<Common.List.Rootstock.LookupRootstock, LookupRootstockFilter>>.ViewCommandProperty<LookupRootstockModule>("AddRootstockCommand",
            AddRootstockCommandProperty_Execute);

        private static void AddRootstockCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupRootstockModule> e)
        {
            RootstockFooterNotifierEventArgs eventArgs = new RootstockFooterNotifierEventArgs();
            // The first notification only asks listeners whether adding may go ahead; any of them
            // can set CancelAdd.
            eventArgs.NotifierLevel = FooterNotifierLevel.OnlyAdding;

            e.EntityView.InstanceFor<ComponentModel.UINotifier<RootstockFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.RootstockFooterNotifierDescription).Notify(eventArgs);
            if (!eventArgs.CancelAdd)
            {
                // A fresh input module with one new item gives the form its own entity and its own
                // save handling.
                InputRootstockModule module = new InputRootstockModule();
                module.CurrentItems.Add();
                InputRootstockDetailControl detail = new InputRootstockDetailControl();
                detail.DataContext = module.CurrentItems;
                // The module's Manager_SaveExecuted takes care of saving; the form title comes
                // from the application resources.
                using (Common.UIModalForm form = new Common.UIModalForm(module, detail, ApplicationResources.Instance.GetString("Core.List.Rootstock.InputRootstockForm.NewRootstockTitle")))
                {
                    if (form.ShowDialog(false) == DialogResult.OK)
                    {
                        // A Guid.Empty id means no usable rootstock was produced, so listeners are
                        // not told about it.
                        if (module.CurrentItems.CurrentItem.Id != Guid.Empty)
                        {
                            // The second notification carries the new id so listeners can use the
                            // created rootstock.
                            eventArgs.NotifierLevel = FooterNotifierLevel.OnlyFromAdding;
                            eventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                            e.EntityView.InstanceFor<ComponentModel.UINotifier<RootstockFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.RootstockFooterNotifierDescription).Notify(eventArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the RightType
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                RootstockFooterNotifierEventArgs eventArgs = new RootstockFooterNotifierEventArgs();
                // Listeners answer this notification through CanExecute.
                eventArgs.NotifierLevel = FooterNotifierLevel.OnlyOverrideRight;

                this.InstanceFor<ComponentModel.UINotifier<RootstockFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.RootstockFooterNotifierDescription).Notify(eventArgs);
                if (eventArgs.CanExecute)
                {
                    // Basic is returned only when the notifier allows it and function "201" exists
                    // with Basic rights; in every other case the answer is No.
                    var function = FunctionManager.Instance.GetFunction("201");
                    if (function != null && function.RightType == RightType.Basic)
                        return RightType.Basic;
                }

                return RightType.No;
            }
        }

        #endregion

        #region LookupModuleBase Overrides

        /// <summary>
        /// Gets the text associated to the specified view.
        /// </summary>
        /// <param name="view">View to get the text from.</param>
        /// <returns>The text associated to the specified view.</returns>
        protected override string ViewToText(LookupRootstockView view)
        {
            return Convert.ToString(view.Entity.Name);
        }

        /// <summary>
        /// Retrieves entity from the specified key.
        /// </summary>
        /// <param name="key">Key to retrieve the entity from.</param>
        /// <returns>Entity corresponding to the specified key.</returns>
        protected override Common.List.Rootstock.LookupRootstock KeyToEntity(Guid key)
        {
            // Keys are resolved only against entities already held by the shared data provider.
            return InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Indicates if the specified entity is referential
        /// </summary>
        /// <param name="entity">Entity to test</param>
        /// <returns>true if the specified entity is referential, otherwise false.</returns>
        protected override bool IsReferentialEntity(Common.List.Rootstock.LookupRootstock entity)
        {
            // IsReferential is stored as a short, so the enum value is cast before comparing.
            return entity.IsReferential == (short)IsReferential.Referential;
        }

        /// <summary>
        /// Loads the entities corresponding to the parameters (in the Params property).
        /// </summary>
        /// <returns>Entities corresponding to the parameters</returns>
        protected override IEnumerable<Common.List.Rootstock.LookupRootstock> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity holds the filter set up by the lookup initializer, such as the one in
            // InputRootstockModule.
            IEnumerable<Common.List.Rootstock.LookupRootstock> listLookupEntities = InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            
            CheckBusinessResult(businessResult);

            return listLookupEntities;
        }

        /// <summary>
        /// Gets a built UserData item from the specified Referential item.
        /// </summary>
        /// <param name="referentialEntity">Referential item</param>
        /// <param name="businessResult">Status with violation occurs during creation.</param>
        /// <returns>The built UserData item.</returns>
        /// <remarks>Should only be called for Referential entities and when CanCreateUserDataFromReferential equals True</remarks>
        protected override Common.List.Rootstock.LookupRootstock AddUserDataEntity(Common.List.Rootstock.LookupRootstock referentialEntity, out BusinessResult businessResult)
        {
            // The caller always gets a non-null result, and the return value is null whenever
            // creation fails.
            businessResult = new BusinessResult();

            Common.List.Rootstock.LookupRootstock lookupRootstockEntity = null;

            Common.List.Rootstock.Rootstock rootstockToCreate = new Common.List.Rootstock.Rootstock();
            // Defaults are applied first, so the fields set after this replace them.
            RootstockRule.InitializeDefaultValues(rootstockToCreate);
            rootstockToCreate.IsVisible = (short)IsVisible.Visible;
            rootstockToCreate.Name = referentialEntity.Name;
            // The referential entry's id becomes the national id; for example, a referential entry
            // X named N produces a visible rootstock named N with NationalId X.
            rootstockToCreate.NationalId = referentialEntity.Id;
            // Missing required fields stop the whole creation, and their violations are what the
            // caller receives.
            businessResult = RootstockRule.CheckRequiredFields(rootstockToCreate);

            if (!businessResult.HasViolations())
            {
                BusinessResult addBusinessResult = new BusinessResult();
                RootstockCollection rootstockCollection = new RootstockCollection();

                // The referential aspect is copied into a new aspect registered with the aspect
                // provider; if none is found, the rootstock keeps the aspect set by its defaults.
                var refAspect = InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).AspectFromId(referentialEntity.Aspect.Id, true);
                if (refAspect != null)
                {
                    Common.Map.Representation.Aspect aspect = new Common.Map.Representation.Aspect(refAspect);
                    InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).Add(aspect);
                    rootstockToCreate.Aspect = aspect;
                }

                rootstockCollection.Add(rootstockToCreate);

                // The service creates the rootstock; on success its Id is used for the lookup
                // entry built next.
                addBusinessResult.Merge(ServiceProviderHelper<IInputRootstockService>.Instance.AddRootstocks(rootstockCollection));

                if (!addBusinessResult.HasViolations())
                {
                    // Creation of the new lookup entity
                    lookupRootstockEntity = new Common.List.Rootstock.LookupRootstock();
                    lookupRootstockEntity.Id = rootstockToCreate.Id;
                    lookupRootstockEntity.Name = rootstockToCreate.Name;
                    // The new entry is user data even though it came from a referential one.
                    lookupRootstockEntity.IsReferential = (short)IsReferential.UserData;
                    lookupRootstockEntity.NationalId = rootstockToCreate.NationalId;
                    lookupRootstockEntity.IsVisible = (short)IsVisible.Visible;
                    lookupRootstockEntity.Aspect = rootstockToCreate.Aspect;

                    // Entry X is removed and the new user-data entry is added, so the provider
                    // does not hold both.
                    InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).RemoveEntity(referentialEntity.Id);
                    InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).AddEntity(lookupRootstockEntity);

                }
                else
                {
                    // Service violations are copied into the out result so the caller sees why
                    // creation failed.
                    businessResult.Merge(addBusinessResult);
                }

                // Add violations are also reported through the module itself, whether or not there
                // were any.
                CheckBusinessResult(addBusinessResult);
            }

            // Null when required fields were missing or the service reported violations.
            return lookupRootstockEntity;
        }
        #endregion
    }
}
