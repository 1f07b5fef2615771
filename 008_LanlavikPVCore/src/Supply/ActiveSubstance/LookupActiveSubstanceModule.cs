using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary> LookupActiveSubstanceModule </summary>
    public class LookupActiveSubstanceModule : LookupReferentialModule<LookupActiveSubstanceModule, Common.Supply.ActiveSubstance.LookupActiveSubstance, Core.Supply.Phyto.InputPhyto.LookupActiveSubstanceView, Guid, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter, Lanlavik.Windows.Data.EntityViewBase<Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>>
    {
        /// <summary>
        /// AddActiveSubstanceCommand property
        /// </summary>
        public static readonly ViewCommandProperty<LookupActiveSubstanceModule> AddActiveSubstanceCommandProperty = new ViewCommandProperty<LookupActiveSubstanceModule>(nameof(AddActiveSubstanceCommand), AddActiveSubstanceCommandProperty_Execute);

        /// <summary> Initializes a new instance of the <see cref="LookupActiveSubstanceModule"/> class. </summary>
        public LookupActiveSubstanceModule() 
        { 
        }
        
        /// <summary>
        ///  AddActiveSubstanceCommand
        /// </summary>
        public ViewCommand AddActiveSubstanceCommand => GetValue(AddActiveSubstanceCommandProperty);

        /// <summary> AddActiveSubstance Command </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The <see cref="ViewCommandExecutedEventArgs{LookupActiveSubstanceModule}"/> instance containing the event data.</param>
        private static void AddActiveSubstanceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupActiveSubstanceModule> e)
        {
            // Notifiy to disable create new Active Substance command
            ActiveSubstanceFooterNotifierEventArgs eventNotifyArgs = new ActiveSubstanceFooterNotifierEventArgs();
            // Main-level notification is sent before the dialog opens so listeners can disable the
            // create command while it is shown.
            eventNotifyArgs.NotifierLevel = FooterNotifierLevel.Main;
            // The notifier is looked up through the calling view, so only listeners registered in
            // that view's scope receive it.
            e.EntityView.InstanceFor<ComponentModel.UINotifier<ActiveSubstanceFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.ActiveSubstanceFooterNotifierDescription).Notify(eventNotifyArgs);
            // Create the new AS
            InputActiveSubstanceModule module = new InputActiveSubstanceModule();
            // Adds a blank item so the detail control has a current item to edit.
            module.CurrentItems.Add();
            InputActiveSubstanceDetailControl inputActiveSubstanceDetailControl = new InputActiveSubstanceDetailControl(); 
            inputActiveSubstanceDetailControl.DataContext = module.CurrentItems;
            UIModalForm activeSubstanceForm = new UIModalForm(module, inputActiveSubstanceDetailControl, ApplicationResources.Instance.GetString("Core.Supply.ActiveSubstance.InputActiveSubstanceForm.NewActiveSubstanceTitle"));
            // An empty Id after OK means nothing was saved, so no added Id is passed
            // in that case.
            bool isSaved = activeSubstanceForm.ShowDialog(false) == Windows.DialogResult.OK && module.CurrentItems.CurrentItem.Id != Guid.Empty;
            // Notifiy to enable create new Active Substance command and add new AS
            eventNotifyArgs.NotifierLevel = FooterNotifierLevel.MainAfter;
            if (isSaved)
            {
                // Passes the new Id so listeners can add and select the created substance.
                eventNotifyArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
            }

            e.EntityView.InstanceFor<ComponentModel.UINotifier<ActiveSubstanceFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.ActiveSubstanceFooterNotifierDescription).Notify(eventNotifyArgs);
        }

        /// <summary>
        /// Gets a value indicating whether CanAddOverride.
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                // Each read sends a None-level notification, and listeners answer through
                // CanExecute on the same args object; the right is then computed from their reply.
                ActiveSubstanceFooterNotifierEventArgs eventNotifyArgs = new ActiveSubstanceFooterNotifierEventArgs();
                eventNotifyArgs.NotifierLevel = FooterNotifierLevel.None;
                InstanceFor<ComponentModel.UINotifier<ActiveSubstanceFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.ActiveSubstanceFooterNotifierDescription).Notify(eventNotifyArgs);
                // Creation is offered only when listeners allow it and the function right "215"
                // grants creation; otherwise None is returned.
                if (eventNotifyArgs.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "215"))
                {
                    return RightType.Own;
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Loads the entities.
        /// </summary>
        /// <returns>
        /// Values.
        /// </returns>
        protected override IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance> LoadEntities()
        {
            BusinessResult<IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance>> businessResult = null;
            // Loads through the data provider, so the results go through its cache and its
            // displayable filtering.
            businessResult = InstanceFor<LookupActiveSubstanceDataProvider>().GetEntities(Params.Entity);
            // Checks the business result before reading Value, so service errors are handled
            // before the list is used.
            CheckBusinessResult(businessResult);
            return businessResult.Value;
        }

        /// <summary>
        /// Returns the entity corresponding to the key of a referential item.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// found entity
        /// </returns>
        protected override Common.Supply.ActiveSubstance.LookupActiveSubstance KeyToEntity(Guid key)
        {
            // Resolves the key through the same provider instance used for the list, so cached
            // entries are reused.
            return InstanceFor<LookupActiveSubstanceDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Converts the view as text.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>
        /// text associates to the view
        /// </returns>
        protected override string ViewToText(Core.Supply.Phyto.InputPhyto.LookupActiveSubstanceView view)
        {
            // The text shown for a selection is the substance name, and the provider's Id-level
            // cache lookup matches on that name.
            return view.Entity.Name;
        }

        /// <summary>
        /// Adds the user data entity in object model to refresh DataProvider caches.
        /// </summary>
        /// <param name="referentialEntity">The [ReferentialActiveSubstance] entity.</param>
        /// <returns>
        /// businessResult with user entity
        /// </returns>
        protected override BusinessResult<Common.Supply.ActiveSubstance.LookupActiveSubstance> AddUserDataEntity(Common.Supply.ActiveSubstance.LookupActiveSubstance referentialEntity)
        {
            // The result is returned even on failure, carrying the service messages, with Value
            // left unset.
            BusinessResult<Common.Supply.ActiveSubstance.LookupActiveSubstance> result = new BusinessResult<Common.Supply.ActiveSubstance.LookupActiveSubstance>(); // To handle errors/messages from service

            // Add entity server
            Common.Supply.ActiveSubstance.ActiveSubstance newActiveSubstance = new Common.Supply.ActiveSubstance.ActiveSubstance();
            // Defaults are set first so the copied referential fields below overwrite them rather
            // than the reverse.
            ActiveSubstanceRule.InitializeDefaultValues(newActiveSubstance, referentialEntity.MaxPlotQuantityUnitId);
            newActiveSubstance.Name = referentialEntity.Name;
            newActiveSubstance.Code = referentialEntity.Code;
            // Links the user copy back to its referential source.
            newActiveSubstance.ReferentialActiveSubstanceId = referentialEntity.Id;
            newActiveSubstance.MaxPlotQuantity = referentialEntity.MaxPlotQuantity;
            // Copies taken from the referential are created locked.
            newActiveSubstance.IsLocked = 1; //// IsLocked at 1 by default for Active Substance from referential
            BusinessResult businessResultAdd = null;
            businessResultAdd = ServiceProviderHelper<IInputActiveSubstanceService>.Instance.AddActiveSubstance(newActiveSubstance);
            result.Merge(businessResultAdd);

            // The cache is changed only after the server add succeeds, so a failure leaves the
            // referential entry listed.
            if (result.IsSuccess)
            {
                // conversion
                Common.Supply.ActiveSubstance.LookupActiveSubstance newLookupActiveSubstance = referentialEntity.DeepCopy();
                // Assumes the add filled in the new Id on newActiveSubstance; the lookup copy
                // takes that Id so both refer to the same user record.
                newLookupActiveSubstance.Id = newActiveSubstance.Id;
                newLookupActiveSubstance.DataKind = DataKinds.User;

                // Remove Referential DB from reference
                InstanceFor<LookupActiveSubstanceDataProvider>().RemoveEntity(referentialEntity.Id);

                // Replace Referential DB by user DB
                InstanceFor<LookupActiveSubstanceDataProvider>().AddEntity(newLookupActiveSubstance);

                result.Value = newLookupActiveSubstance;
            }

            return result;
        }

        /// <summary>
        /// Determines whether [is referential entity] [the specified entity].
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if [is referential entity] [the specified entity]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsReferentialEntity(Common.Supply.ActiveSubstance.LookupActiveSubstance entity)
        {
            // Only Referential entries are turned into user copies when picked; User and other
            // kinds are used as they are.
            return entity.DataKind == DataKinds.Referential;
        }
    }
}
