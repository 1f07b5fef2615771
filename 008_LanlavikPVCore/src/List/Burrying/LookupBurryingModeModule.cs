/*
 * Supports picking burying modes from a list. LookupBurryingModeModule loads them through the
 * context-controlled LookupBurryingModeDataProvider and shows each by Name. Its add command gates
 * the new-item modal form with a footer-notifier Check and reports a successful add with a Valid
 * notification. AddUserDataEntity validates and saves a BurryingMode copied from a referential
 * entry, then gives the provider the new and old entries. LookupBurryingModeReferentialModule
 * exposes only the names from that same provider, and LookupBurryingModeView turns the referential
 * and visibility flags into display strings. Sort state is written into _sortColumns whenever the
 * manager raises LoadFormatState.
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
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Module lookup des modes d'enfouissement
    /// </summary>
    public class LookupBurryingModeModule : LookupReferentialModule<LookupBurryingModeModule, LookupBurryingMode, LookupBurryingModeView, Guid, LookupBurryingModeFilter>
    {
        #region Attributes
        /// <summary>
        /// Target of the format-state helper; passed by ref, so the list may be created or replaced
        /// there.
        /// </summary>
        List<SortedColumn> _sortColumns;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupBurryingModeModule"/> class.
        /// </summary>
        public LookupBurryingModeModule()
        {
            // Hooked in the constructor, so every format-state load applies its sort settings to
            // this module.
            this.Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);
        }
        #endregion

        #region Events
        /// <summary>
        /// Applies the main format state's sorting to _sortColumns and throws the business result
        /// if the helper reported violations.
        /// </summary>
        void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // Passed by ref, so the helper may assign the result object checked next.
            BusinessResult businessResult = null;
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            if (businessResult.HasViolations())
                this.ThrowBusinessResult(businessResult);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Gets the add burrying mode command.
        /// </summary>
        public Lanlavik.Windows.Input.ViewCommand AddBurryingModeCommand
        {
            get
            {
                return base.GetValue(AddBurryingModeCommandProperty);
            }
        }

        /// <summary>
        /// The add burrying mode command property
        /// </summary>
        public static readonly ViewCommandProperty<LookupBurryingModeModule> AddBurryingModeCommandProperty = new ViewCommandProperty<LookupBurryingModeModule>("AddBurryingModeCommand", AddBurryingModeCommandProperty_Execute);
        /// <summary>
        /// Notifies the footer in two stages with one shared args object. At Check level a listener
        /// can set CancelAdd to stop the add. Only after the modal form returns OK with a non-empty
        /// item Id is a Valid notification sent, carrying AddedEntityId. If either condition fails,
        /// nothing further is sent.
        /// </summary>
        private static void AddBurryingModeCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupBurryingModeModule> e)
        {
            BurryingModeFooterNotifierEventArgs args = new BurryingModeFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.Check };
            e.EntityView.InstanceFor(ListFooterNotifierDescriptions.BurryingModeFooterNotifierDescription).Notify(args);
            if (!args.CancelAdd)
            {
                // The input module gets one new current item, and the detail control is bound to
                // its CurrentItems.
                InputBurryingModeModule burryingModeModule = new InputBurryingModeModule();
                burryingModeModule.CurrentItems.Add();
                var burryingModeDetailControl = new InputBurryingModeDetailControl { DataContext = burryingModeModule.CurrentItems };
                UIModalForm modalForm = new UIModalForm(burryingModeModule, burryingModeDetailControl, ApplicationResources.Instance.GetString("Core.List.Burrying.InputBurryingModeForm.NewBurryingModeTitle"));

                // Both conditions are needed: a dialog closed with OK whose item Id is still
                // Guid.Empty sends no Valid notification.
                if (modalForm.ShowDialog(false) == DialogResult.OK && burryingModeModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                {
                    // Reusing args means earlier listener changes stay on it; only the level and
                    // the added Id are updated here.
                    args.NotifierLevel = FooterNotifierLevel.Valid;
                    args.AddedEntityId = burryingModeModule.CurrentItems.CurrentItem.Id;

                    e.EntityView.InstanceFor(ListFooterNotifierDescriptions.BurryingModeFooterNotifierDescription).Notify(args);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the can add overide right type.
        /// </summary>
        public Rights.RightType CanAddOverrideRightType
        {
            // Computed on each read. ReadWrite requires CanExecute from an Initialize-level
            // notification and a function with code "37" that has ReadWrite. For example, if
            // CanExecute is false, the function lookup is skipped and the result is Unauthorized.
            get
            {
                BurryingModeFooterNotifierEventArgs args = new BurryingModeFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.Initialize };
                this.InstanceFor(ListFooterNotifierDescriptions.BurryingModeFooterNotifierDescription).Notify(args);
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

        protected override string ViewToText(LookupBurryingModeView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Uses the same context-controlled provider description as LoadEntities to find the entity
        /// for a key.
        /// </summary>
        protected override LookupBurryingMode KeyToEntity(Guid key)
        {
            return this.InstanceFor(LookupBurryingModeDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// An entity is referential only if IsReferential is exactly 1.
        /// </summary>
        protected override bool IsReferentialEntity(LookupBurryingMode entity)
        {
            return entity.IsReferential == 1;
        }
        /// <summary>
        /// Charge les élements à afficher
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupBurryingMode> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity is the filter; ThrowBusinessResult raises violations before the
            // entities are returned.
            IEnumerable<LookupBurryingMode> result = this.InstanceFor(LookupBurryingModeDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return result;
        }
        /// <summary>
        /// Creates a user-owned copy of a referential mode. On success it returns a visible,
        /// User-flagged lookup entry with the saved Id. If either validation or the service reports
        /// violations, it returns null and businessResult holds the violations.
        /// </summary>
        protected override LookupBurryingMode AddUserDataEntity(LookupBurryingMode referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            LookupBurryingMode lookupBurryingMode = null;
            //Initialisation des valeurs par défaut
            var newBurryingMode = new BurryingMode();
            var rule = new BurryingModeRule();
            // Defaults come first, so the copied Name, NationalId and forced visibility below
            // overwrite whatever the defaults set.
            rule.InitializeBurryingModeDefaultValues(newBurryingMode, businessResult);
            newBurryingMode.IsVisible = (short)IsVisibleKind.Visible;
            newBurryingMode.Name = referentialEntity.Name;
            // NationalId keeps the referential entry's Id, linking the copy back to it.
            newBurryingMode.NationalId = referentialEntity.Id;
            
            // This check and the default initialization share one result; any violation prevents
            // the service call.
            rule.CheckBurryindModeRequiredFields(newBurryingMode, businessResult);
            if (!businessResult.HasViolations())
            {
                BusinessResult methodResult = null;
                ServiceProviderHelper<IInputBurryingModeService>.Instance.AddBurryingMode(newBurryingMode, out methodResult);
                if (!methodResult.HasViolations())
                {
                    //Mise à jour du contexte si l'ajout a fonctionné
                    lookupBurryingMode = new LookupBurryingMode();
                    // The Id comes from newBurryingMode after the service call.
                    lookupBurryingMode.Id = newBurryingMode.Id;
                    lookupBurryingMode.Name = newBurryingMode.Name;
                    // The lookup entry is marked User and visible, independent of the referential
                    // entry's own flags.
                    lookupBurryingMode.IsReferential = (short)LookupReferentialKind.User;
                    lookupBurryingMode.NationalId = newBurryingMode.NationalId;
                    lookupBurryingMode.IsVisible = (short)IsVisibleKind.Visible;
                    // The provider receives both the new user entry and the referential entry it
                    // was made from.
                    this.InstanceFor(LookupBurryingModeDataProvider.ContextDescription).UpdateEntities(lookupBurryingMode, referentialEntity);

                }
                else
                {
                    // Moves the service's violations into the caller's result; lookupBurryingMode
                    // stays null.
                    businessResult.Merge(methodResult);
                }
            }
            return lookupBurryingMode;
        }
        #endregion
    }

    /// <summary>
    /// Module lookup value des modes d'enfouissement
    /// </summary>
    public class LookupBurryingModeReferentialModule : PV.Common.Lookup.LookupValueModule<LookupBurryingModeReferentialModule, string, LookupBurryingModeFilter>
    {
        #region overrides

        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;
            // Loads with the same provider and filter as the main module and projects each entity
            // to its Name, so the values are plain strings.
            return GetValuesOf<LookupBurryingMode>(this.InstanceFor(LookupBurryingModeDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult), burryingMode => burryingMode.Name);
        }
        #endregion

    }

    /// <summary>
    /// Vue de lookup de BurryingMode
    /// </summary>
    public class LookupBurryingModeView : EntityViewBase<LookupBurryingMode>
    {
        #region properties

        /// <summary>
        /// Get the Referential foreground
        /// </summary>
        public string ReferentialForeground
        {
            // The foreground depends on both the referential flag and the visibility flag.
            get { return PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible); }
        }

        /// <summary>
        /// Get the Referential Font Style
        /// </summary>
        public string ReferentialFontStyle
        {
            // The font style depends on the referential flag alone.
            get { return PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential); }
        }

        #endregion

        #region Constructor
        #endregion
    }
}
