/*
 * Runs a lookup of burying-delay entries: LoadEntities fetches them through the context-controlled
 * LookupBurryingDelayDataProvider, and ViewToText shows each one by Name. AddBurryingDelayCommand
 * first asks the footer notifier whether an add may go ahead, then opens a modal input form on a
 * new item, and notifies the footer again with the saved Id. AddUserDataEntity turns a referential
 * entry into a saved user entry and hands both entries to the provider. Sort settings reach the
 * private _sortColumns field through the manager's LoadFormatState event. LookupBurryingDelayView
 * derives display strings from the entity's referential and visibility flags.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Module lookup des délais d'enfouissement
    /// </summary>
    public class LookupBurryingDelayModule : LookupReferentialModule<LookupBurryingDelayModule, LookupBurryingDelay, LookupBurryingDelayView, Guid, LookupBurryingDelayFilter>
    {
        #region Attributes
        /// <summary>
        /// Filled by Manager_LoadFormatState from the saved format state; it is passed by ref, so
        /// the helper may assign a new list.
        /// </summary>
        List<SortedColumn> _sortColumns;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupBurryingDelayModule"/> class.
        /// </summary>
        public LookupBurryingDelayModule()
        {
            // Subscribed in the constructor, so sort settings are applied each time the manager
            // raises LoadFormatState for this module.
            this.Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);
        }
        #endregion

        #region Events
        /// <summary>
        /// Copies the main format state's sort settings into _sortColumns and raises any violations
        /// the helper reported through ThrowBusinessResult.
        /// </summary>
        void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // Passed by ref, so the helper may assign the result object that is checked below.
            BusinessResult businessResult = null;
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            if (businessResult.HasViolations())
                this.ThrowBusinessResult(businessResult);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Gets the add burrying delay command.
        /// </summary>
        public Lanlavik.Windows.Input.ViewCommand AddBurryingDelayCommand
        {
            get
            {
                return base.GetValue(AddBurryingDelayCommandProperty);
            }
        }

        /// <summary>
        /// The add burrying delay command property
        /// </summary>
        public static readonly ViewCommandProperty<LookupBurryingDelayModule> AddBurryingDelayCommandProperty = new ViewCommandProperty<LookupBurryingDelayModule>("AddBurryingDelayCommand", AddBurryingDelayCommandProperty_Execute);
        /// <summary>
        /// Works in two notifier passes that share one args object. A Check pass lets listeners
        /// veto the add through CancelAdd. Then the modal form opens, and a Valid pass carrying
        /// AddedEntityId follows only on success. For example, if the dialog is closed without OK,
        /// or the item's Id is still Guid.Empty, no second notification is sent.
        /// </summary>
        private static void AddBurryingDelayCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupBurryingDelayModule> e)
        {
            BurryingDelayFooterNotifierEventArgs args = new BurryingDelayFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.Check };
            e.EntityView.InstanceFor(ListFooterNotifierDescriptions.BurryingDelayFooterNotifierDescription).Notify(args);
            if (!args.CancelAdd)
            {
                // A fresh input module is given one new current item, and that item collection
                // becomes the detail control's data context.
                InputBurryingDelayModule burryingDelayModule = new InputBurryingDelayModule();
                burryingDelayModule.CurrentItems.Add();
                var burryingDelayDetailControl = new InputBurryingDelayDetailControl { DataContext = burryingDelayModule.CurrentItems };
                UIModalForm modalForm = new UIModalForm(burryingDelayModule, burryingDelayDetailControl, ApplicationResources.Instance.GetString("Core.List.Burrying.InputBurryingDelayForm.NewBurryingDelayTitle"));

                // OK alone is not enough; the current item must also have a non-empty Id before
                // the footer is told about it.
                if (modalForm.ShowDialog(false) == DialogResult.OK && burryingDelayModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                {
                    // The same args instance is reused, so only the level and the new Id change
                    // for the second notification.
                    args.NotifierLevel = FooterNotifierLevel.Valid;
                    args.AddedEntityId = burryingDelayModule.CurrentItems.CurrentItem.Id;

                    e.EntityView.InstanceFor(ListFooterNotifierDescriptions.BurryingDelayFooterNotifierDescription).Notify(args);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the can add overide right type.
        /// </summary>
        public Rights.RightType CanAddOverrideRightType
        {
            // Re-evaluated on every read. An Initialize-level notification must set CanExecute,
            // and the function fetched with code "37" must exist with ReadWrite. For example, if
            // CanExecute is true but GetFunction returns null, the result is Unauthorized.
            get
            {
                BurryingDelayFooterNotifierEventArgs args = new BurryingDelayFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.Initialize };
                this.InstanceFor(ListFooterNotifierDescriptions.BurryingDelayFooterNotifierDescription).Notify(args);
                if (args.CanExecute)
                {
                    var function = FunctionManager.Instance.GetFunction("37");
                    if (function != null && function.RightType == Rights.RightType.ReadWrite)
                        return Rights.RightType.ReadWrite;
                }
                return Rights.RightType.Unauthorized;
            }
        }
        #region Overrides

        protected override string ViewToText(LookupBurryingDelayView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Resolves the key through the same context-controlled provider description that
        /// LoadEntities uses.
        /// </summary>
        protected override LookupBurryingDelay KeyToEntity(Guid key)
        {
            return this.InstanceFor(LookupBurryingDelayDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Only the exact value 1 counts as referential; any other value is treated as
        /// non-referential.
        /// </summary>
        protected override bool IsReferentialEntity(LookupBurryingDelay entity)
        {
            return entity.IsReferential == 1;
        }
        /// <summary>
        /// Charge les élements à afficher
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupBurryingDelay> LoadEntities()
        {
            // The module's Params.Entity acts as the filter; violations are raised before the list
            // is returned.
            BusinessResult businessResult;
            IEnumerable<LookupBurryingDelay> result = this.InstanceFor(LookupBurryingDelayDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return result;
        }
        /// <summary>
        /// Returns null whenever validation or the service call reports violations, and those
        /// violations are left in businessResult. On success it returns a User-flagged lookup entry
        /// built from the saved delay.
        /// </summary>
        protected override LookupBurryingDelay AddUserDataEntity(LookupBurryingDelay referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            LookupBurryingDelay lookupBurryingDelay = null;
            //Initialisation des valeurs par défaut
            var newBurryingDelay = new BurryingDelay();
            var rule = new BurryingDelayRule();
            // Defaults are applied first, so the Name, NationalId and IsVisible assignments below
            // take precedence over them.
            rule.InitializeBurryingDelayDefaultValues(newBurryingDelay, businessResult);
            newBurryingDelay.IsVisible = (short)IsVisibleKind.Visible;
            newBurryingDelay.Name = referentialEntity.Name;
            // NationalId links the user copy back to the referential entry's Id.
            newBurryingDelay.NationalId = referentialEntity.Id;

            // Violations from initialization and from the required-field check collect in one
            // result, and any of them skips the service call.
            rule.CheckBurryindDelayRequiredFields(newBurryingDelay, businessResult);
            if (!businessResult.HasViolations())
            {
                BusinessResult methodResult = null;
                ServiceProviderHelper<IInputBurryingDelayService>.Instance.AddBurryingDelay(newBurryingDelay, out methodResult);
                if (!methodResult.HasViolations())
                {
                    //Mise à jour du contexte si l'ajout a fonctionné
                    lookupBurryingDelay = new LookupBurryingDelay();
                    // The Id is read from newBurryingDelay after the service call has run.
                    lookupBurryingDelay.Id = newBurryingDelay.Id;
                    lookupBurryingDelay.Name = newBurryingDelay.Name;
                    // The new entry is always flagged User and visible, whatever flags the
                    // referential entry carried.
                    lookupBurryingDelay.IsReferential = (short)LookupReferentialKind.User;
                    lookupBurryingDelay.NationalId = newBurryingDelay.NationalId;
                    lookupBurryingDelay.IsVisible = (short)IsVisibleKind.Visible;
                    // Passes the new user entry and the referential entry it came from to the
                    // provider in one call.
                    this.InstanceFor(LookupBurryingDelayDataProvider.ContextDescription).UpdateEntities(lookupBurryingDelay, referentialEntity);

                }
                else
                {
                    // Service violations are merged so the caller sees them in businessResult, and
                    // the method returns null.
                    businessResult.Merge(methodResult);
                }
            }
            return lookupBurryingDelay;
        }
        #endregion
    }


    /// <summary>
    /// Vue de lookup de BurryingDelay
    /// </summary>
    public class LookupBurryingDelayView : EntityViewBase<LookupBurryingDelay>
    {
        #region properties

        /// <summary>
        /// Get the Referential foreground
        /// </summary>
        public string ReferentialForeground
        {
            // Combines the referential flag with visibility, so the colour can change when either
            // flag changes.
            get { return PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible); }
        }

        /// <summary>
        /// Get the Referential Font Style
        /// </summary>
        public string ReferentialFontStyle
        {
            // Depends only on the referential flag; visibility does not affect the font style.
            get { return PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential); }
        }

        #endregion

        #region Constructor
        #endregion
    }
}
