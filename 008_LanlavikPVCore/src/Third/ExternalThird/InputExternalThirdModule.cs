/*
 * Runs the input screen for external third parties in one of two modes, company or farm, chosen
 * through the Mode view value. NewExternalThird copies lock flags and preset kinds from a footer
 * event, then adds a new item; the lock flags make the matching per-kind right properties
 * read-only. Field rights and visibility come from FunctionManager functions and from the current
 * item's read-only state, and they are refreshed when Mode or the current position changes. The
 * constructor hooks view-instance, lookup and command events. LoadData fetches records through the
 * service with a filter built from Filter and Mode, and SaveExecutedInternal adds or updates the
 * current record, asks about name unicity and then broadcasts a data-changed notification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    public class InputExternalThirdModule : InputThirdModule<Common.Third.ExternalThird.ExternalThird, InputExternalThird.ExternalThirdView, ExternalThirdDeleteManager, Guid>
    {
        #region members

        /// <summary>
        /// Only NewExternalThird sets this flag. When it is true and the farm-group function grants
        /// any right, ExternalThirdFarmGroupRight lowers that right to ReadOnly.
        /// </summary>
        private bool _lockFarmGroup;
        /// <summary>
        /// The kind lock flags below are also copied in NewExternalThird. Each one makes its
        /// matching kind right property return ReadOnly instead of ReadWrite, and each keeps its
        /// value until the next NewExternalThird call.
        /// </summary>
        private bool _lockLaboratoryKind;
        private bool _lockWorkProviderKind;
        private bool _lockEffluentProducerReceiverKind;
        private bool _lockSupplierKind;
        private bool _lockOwnerKind;
        private bool _lockClientKind;
        private bool _lockEquipmentSupplierKind;
        private bool _lockServiceProviderKind;
        /// <summary>
        /// Farm group handed over by NewExternalThird. When it is not Guid.Empty,
        /// ExternalThirdViewInstance_SetDefaultValues uses it in place of the filter's default farm
        /// group.
        /// </summary>
        private Guid _creatingFarmGroupId = Guid.Empty;
        /// <summary>
        /// Cache for FarmGroupHeaderLabel. Empty means not fetched yet, so an empty label returned
        /// by the helper is fetched again on every read.
        /// </summary>
        private string _farmGroupHeaderLabel = string.Empty;
        /// <summary>
        /// Cached farm-group right, where null means not fetched yet. It is only filled while Mode
        /// is Farm.
        /// </summary>
        private RightType? _externalThirdFarmGroupRight;
        /// <summary>
        /// Created on the first read of LookupHarvestYearDataProvider and reused afterwards.
        /// </summary>
        private LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;

        /// <summary>
        /// Raised in SaveExecutedInternal after the user answers No to the unicity warning, once
        /// Unicity warnings have been put on Name and FirstName.
        /// </summary>
        public event EventHandler ModifyCurrentNameChoosed;

        #endregion

        #region properties

        public LookupHarvestYearDataProvider LookupHarvestYearDataProvider
        {
            get
            {
                if (_lookupHarvestYearDataProvider == null)
                {
                    // Resolved through InstanceFor with the provider's ApplicationDescription and
                    // kept for later reads.
                    _lookupHarvestYearDataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                }
                return _lookupHarvestYearDataProvider;
            }
        }

        /// <summary>
        /// Backed by ModeProperty. Many right and visibility properties below declare
        /// DependOn("Mode"), so they refresh when it changes. Mode also shapes the filter built in
        /// LoadData and SaveExecutedInternal.
        /// </summary>
        public ExternalThirdMode Mode
        {
            get { return GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Gives ReadOnly when NewExternalThird received LockLaboratoryKind, otherwise ReadWrite,
        /// without asking FunctionManager. The kind right getters that follow work the same way,
        /// each on its own lock flag.
        /// </summary>
        public RightType LaboratoryKindRightType
        {
            get
            {
                bool lockLaboratoryKind = _lockLaboratoryKind;
                if (lockLaboratoryKind)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType WorkProviderKindRightType
        {
            get
            {
                bool isWorkProvider = _lockWorkProviderKind;
                if (isWorkProvider)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType SupplierKindRightType
        {
            get
            {
                bool lockSupplierKind = _lockSupplierKind;
                if (lockSupplierKind)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType OwnerKindRightType
        {
            get
            {
                bool lockSupplierKind = _lockOwnerKind;
                if (lockSupplierKind)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType ClientKindRightType
        {
            get
            {
                bool lockSupplierKind = _lockClientKind;
                if (lockSupplierKind)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType EquipmentSupplierKindRightType
        {
            get
            {
                bool isEquipmentSupplier = _lockEquipmentSupplierKind;
                if (isEquipmentSupplier)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        public RightType ServiceProviderKindRightType
        {
            get
            {
                bool isServiceProvider = _lockServiceProviderKind;
                if (isServiceProvider)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Libellé de l'en-tête de groupe d'exploitation.
        /// </summary>
        [DependOn("Mode")]
        public string FarmGroupHeaderLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_farmGroupHeaderLabel))
                {
                    // Fetched on the first read from the farm-group display info for function
                    // "23", then reused for later reads.
                    _farmGroupHeaderLabel = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "23").FarmGroupHeaderLabel;
                }

                return _farmGroupHeaderLabel;
            }
        }

        [DependOn("Mode")]
        public RightType ExternalThirdFarmGroupRight
        {
            get
            {
                // Applies only in Farm mode; in any other mode the farm group field gets
                // RightType.None.
                if (Mode == ExternalThirdMode.Farm)
                {
                    if (!_externalThirdFarmGroupRight.HasValue)
                    {
                        // Fetched once and cached, so later reads in Farm mode skip the helper
                        // call.
                        _externalThirdFarmGroupRight = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "23").FarmGroupRightType;
                    }

                    // A lock can only narrow a right that exists. For example, right ReadWrite
                    // with _lockFarmGroup true gives ReadOnly, while right None with the lock set
                    // stays None.
                    if (_externalThirdFarmGroupRight != RightType.None && _lockFarmGroup)
                    {
                        return RightType.ReadOnly;
                    }

                    return _externalThirdFarmGroupRight.Value;
                }

                return RightType.None;
            }
        }

        [DependOn("Mode")]
        public RightType ExternalThirdCompanyRight
        {
            get
            {
                if (Mode == ExternalThirdMode.Company)
                {
                    // Asks for the "CompanyMaster" function on every read; the result is not
                    // cached.
                    return FunctionManager.Instance.GetFunction("CompanyMaster").RightType;
                }

                return RightType.None;
            }
        }

        [DependOn("Mode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType ExternalThirdFarmModeRight
        {
            get
            {
                if (Mode == ExternalThirdMode.Farm)
                {
                    // A read-only current item, as marked in
                    // ExternalThirdViewInstance_Initialized, forces ReadOnly before the right of
                    // function "23" is consulted. With no current item, the function right
                    // decides.
                    if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsReadOnly)
                    {
                        return RightType.ReadOnly;
                    }

                    return FunctionManager.Instance.GetFunction("23").RightType;
                }

                return RightType.None;
            }
        }

        [DependOn("Mode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType ExternalThirdRight
        {
            get
            {
                // Any mode other than Farm falls through to the company-mode right, which returns
                // None unless Mode is Company. So Mode None yields None.
                if (Mode == ExternalThirdMode.Farm)
                {
                    return ExternalThirdFarmModeRight;
                }
                return ExternalThirdCompanyModeRight;
            }
        }
        [DependOn("Mode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public Visibility ExternalThirdCompanyVisibility
        {
            get
            {
                // Visible exactly when Mode is Company. In that case the current item is read-only
                // or function "22" returns a right that is not None. For example, Mode Farm gives
                // Collapsed.
                if (ExternalThirdCompanyModeRight != RightType.None)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        [DependOn("Mode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public Visibility ExternalThirdFarmVisibility
        {
            get
            {
                // Same rule for farm mode: Visible only when Mode is Farm and
                // ExternalThirdFarmModeRight is not None.
                if (ExternalThirdFarmModeRight != RightType.None)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        [DependOn("Mode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType ExternalThirdCompanyModeRight
        {
            get
            {
                if (Mode == ExternalThirdMode.Company)
                {
                    // Mirrors ExternalThirdFarmModeRight: a read-only current item gives ReadOnly,
                    // otherwise the right of function "22" applies.
                    if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsReadOnly)
                    {
                        return RightType.ReadOnly;
                    }

                    return FunctionManager.Instance.GetFunction("22").RightType;
                }

                return RightType.None;
            }
        }
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType IsEffluentProducerReceiverRightType
        {
            get
            {
                // Even with the DependOn on the current position, the value depends only on the
                // lock flag set by NewExternalThird.
                bool isEffluentProducerReceiver = _lockEffluentProducerReceiverKind;
                if (isEffluentProducerReceiver)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }
        public static RightType ExtranjeroIdRightType
        {
            get
            {
                // When function "303" has no right, the result is None; otherwise it is ReadWrite.
                // It is never ReadOnly, and being static it asks FunctionManager on every access.
                bool extranjeroIdRightType = FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303");
                if (!extranjeroIdRightType)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;

            }
        }
        /// <summary>
        /// Constant values that do not depend on Mode or on any instance state.
        /// </summary>
        public static Visibility ThirdAndCompanyThirdKindsVisibility
        {
            get
            {
                return Visibility.Visible;

            }
        }
        public static Visibility FarmThirdKindsVisibility
        {
            get
            {
                return Visibility.Collapsed;

            }
        }

        #endregion

        #region ctor

        public InputExternalThirdModule()
        {
            // These handlers attach to the shared ExternalThirdViewInstance, so this module
            // supplies the defaults, the read-only state and the validation for each view entity.
            InputExternalThird.ExternalThirdView.ExternalThirdViewInstance.SetDefaultValues += ExternalThirdViewInstance_SetDefaultValues;
            InputExternalThird.ExternalThirdView.ExternalThirdViewInstance.Initialized += ExternalThirdViewInstance_Initialized;
            InputExternalThird.ExternalThirdView.ExternalThirdViewInstance.Validating += ExternalThirdViewInstance_Validating;

            #region Company
            // The CompanyId field's lookup uses LookupCompany_Initialize to preselect the filter's
            // companies.
            LookupCompanyModule.LookupEvents[(Windows.Data.PropertyDescription.InputPropertyDescriptor)InputExternalThird.ExternalThirdDescriptionView.CompanyIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupCompanyFilter>>(LookupCompany_Initialize);
            #endregion

            #region FarmGroup
            // The FarmGroupId field's lookup uses LookupFarmGroup_Initialize, which needs a
            // current item.
            LookupFarmGroupModule.LookupEvents[(Windows.Data.PropertyDescription.InputPropertyDescriptor)InputExternalThird.ExternalThirdDescriptionView.FarmGroupIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmGroupFilter>>(LookupFarmGroup_Initialize);
            #endregion

            // Lets Manager_PreviewCommandCanExecute disable delete in farm mode when only
            // read-only items would be deleted.
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
        }

        #endregion

        #region methods

        /// <summary>
        /// Stores the footer's farm group and lock flags before CurrentItems.Add creates the item,
        /// so that defaults and rights computed for the new item can see them.
        /// </summary>
        public void NewExternalThird(ExternalThirdFooterNotifierEventArgs eventArgs)
        {
            _creatingFarmGroupId = eventArgs.FarmGroupId;
            _lockFarmGroup = eventArgs.LockFarmGroup;
            _lockLaboratoryKind = eventArgs.LockLaboratoryKind;
            _lockWorkProviderKind = eventArgs.LockWorkProviderKind;
            _lockSupplierKind = eventArgs.LockSupplierKind;
            _lockOwnerKind = eventArgs.LockOwnerKind;
            _lockClientKind = eventArgs.LockClientKind;
            _lockEffluentProducerReceiverKind = eventArgs.LockEffluentProducerReceiverKind;
            _lockEquipmentSupplierKind = eventArgs.LockEquipementSupplierKind;
            _lockServiceProviderKind = eventArgs.LockServiceProviderKind;

            // Adds an item; the lines that follow expect CurrentItem to be that new item.
            CurrentItems.Add();

            // Opens an edit on the new item's ThirdKind, then copies the eight kind flags from
            // eventArgs.ThirdKind one by one.
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.BeginEdit();

            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsClient = eventArgs.ThirdKind.IsClient;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsEquipmentSupplier = eventArgs.ThirdKind.IsEquipmentSupplier;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsLaboratory = eventArgs.ThirdKind.IsLaboratory;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsOwner = eventArgs.ThirdKind.IsOwner;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsServiceProvider = eventArgs.ThirdKind.IsServiceProvider;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsSupplier = eventArgs.ThirdKind.IsSupplier;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsWorkProvider = eventArgs.ThirdKind.IsWorkProvider;
            CurrentItems.CurrentItem.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = eventArgs.ThirdKind.IsEffluentProducerReceiver;

        }

        /// <summary>
        /// Aborts if the base save fails. With a current item and no pending deletions, it builds
        /// the updated entity and adds or updates it through IInputExternalThirdService, then
        /// notifies listeners if CheckBusinessResult accepts the result. Returns true when the
        /// final result has no violations.
        /// </summary>
        protected override bool SaveExecutedInternal()
        {
            if (base.SaveExecutedInternal() == false)
            {
                return false;
            }

            // Starts empty, so the deletion path and unchanged items end with a result that has no
            // violations.
            BusinessResult result = new BusinessResult();
            DataChangedNotifierEventArgs dataChangedNotifierEventArgs = new DataChangedNotifierEventArgs();
            // Built from Filter and Mode at PV_ALL level, the same way LoadData builds its filter.
            ExternalThirdFilter filterExternalThird = new ExternalThirdRule().InitializeExternalThirdFilter(Filter, Mode, Common.BusinessFilter.FilterInfoLevels.PV_ALL);

            // If any entity is marked for deletion, the add and update block is skipped and the
            // empty result decides the outcome.
            if (CurrentItems.CurrentItem != null && DeletedEntities.Count == 0)
            {
                Common.Third.ExternalThird.ExternalThird updatedExternalThird = GetUpdatedThird();

                // ThirdDescription comes from a copy without custom city references, and
                // Description comes from the UpdatingEntity.
                updatedExternalThird.ThirdDescription = GetThirdWithoutCustomCitiesReference().ThirdDescription;

                updatedExternalThird.Description = CurrentItems.CurrentItem.UpdatingEntity.Description;

                if (!IsDeleting)
                {
                    if (CurrentItems.CurrentItem.IsAdded)
                    {
                        // The first call passes true. If the result carries a Unicity violation,
                        // the user is asked and, on Yes, the same entity is sent again with false.
                        ServiceProviderHelper<IInputExternalThirdService>.Instance.AddExternalThird(updatedExternalThird, filterExternalThird, true, out result);

                        // unicité du code externe & messages de confirmation
                        if (result.HasViolations(Data.BusinessErrorKindsPV.FieldRef.Unicity))
                        {
                            if (DialogBox.Warning(result.AllViolations(Data.BusinessErrorKindsPV.FieldRef.Unicity)[0].Message, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                ServiceProviderHelper<IInputExternalThirdService>.Instance.AddExternalThird(updatedExternalThird, filterExternalThird, false, out result);
                            }
                            else
                            {
                                // On No, the service result is replaced by a fresh one holding
                                // only Unicity warnings on the ThirdDescription's Name and
                                // FirstName. These warnings are what the method checks and returns
                                // from then on.
                                result = new BusinessResult();
                                result.EntitiesRef[updatedExternalThird].PropertiesRef["ThirdDescription"].EntityChildRef[updatedExternalThird.ThirdDescription].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Warning, "Core.Third.ExternalThird.Message.ExternalThirdNameUnicityWarning");
                                result.EntitiesRef[updatedExternalThird].PropertiesRef["ThirdDescription"].EntityChildRef[updatedExternalThird.ThirdDescription].PropertiesRef["FirstName"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Warning, "Core.Third.ExternalThird.Message.ExternalThirdNameUnicityWarning");
                                // This is raised only when something has subscribed to
                                // ModifyCurrentNameChoosed.
                                EventHandler modifyCurrentNameChoosed = ModifyCurrentNameChoosed;
                                if (modifyCurrentNameChoosed != null) modifyCurrentNameChoosed(this, new EventArgs());
                            }
                        }

                        //Notification
                        dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Insertion;
                        // Ids holds only the saved id. The notification is sent later, and only if
                        // CheckBusinessResult accepts the result.
                        dataChangedNotifierEventArgs.Ids = new List<Guid>();
                        dataChangedNotifierEventArgs.Ids.Add(updatedExternalThird.Id);
                        // After a clean add, the record's company or farm group becomes the filter
                        // default. ExternalThirdViewInstance_SetDefaultValues reads these defaults
                        // through DefaultFilterSettingsHelper for the next new record.
                        if (!result.HasViolations())
                        {
                            switch (Mode)
                            {
                                case ExternalThirdMode.Company:
                                    if (CurrentItems.CurrentItem.Entity.Description.CompanyId.HasValue)
                                    {
                                        DefaultFilterSettingsHelper.SetDefaultCompanyId(Filter, CurrentItems.CurrentItem.Entity.Description.CompanyId.Value);
                                    }
                                    break;
                                case ExternalThirdMode.Farm:
                                    if (CurrentItems.CurrentItem.Entity.Description.FarmGroupId.HasValue)
                                    {
                                        DefaultFilterSettingsHelper.SetDefaultFarmGroupId(Filter, CurrentItems.CurrentItem.Entity.Description.FarmGroupId.Value);
                                    }
                                    break;
                            }
                        }
                    }
                    else if (CurrentItems.CurrentItem.IsModified)            // Si modification
                    {
                        // Mise à jour du third

                        ServiceProviderHelper<IInputExternalThirdService>.Instance.UpdateExternalThird(updatedExternalThird, filterExternalThird, CalculateExternalThirdInfoLevels(), out result);

                        //Notification
                        dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Update;
                        // The update notification carries only this record's id, the same as for
                        // insertion.
                        dataChangedNotifierEventArgs.Ids = new List<Guid>();
                        dataChangedNotifierEventArgs.Ids.Add(updatedExternalThird.Id);
                    }
                    else
                    {
                        // Neither added nor modified, so nothing is sent to the service. The empty
                        // result counts as success, and the notification arguments keep their
                        // initial values.
                        result = new BusinessResult();
                    }
                }
            }

            if (CheckBusinessResult(result))
            {
                // Broadcasts through the UINotifier registered under
                // ExternalThirdDataNotifierChangedDescription.
                InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notify(dataChangedNotifierEventArgs);
            }

            return !(result.HasViolations());
        }


        void Manager_PreviewCommandCanExecute(object sender, Windows.Data.PreviewCommandEventArgs e)
        {
            // Only DeleteCommand in Farm mode is affected; in every other case CanExecute is left
            // as it arrived.
            if (e.Command.Equals(Windows.Data.UIModuleManager.DeleteCommand))
            {
                if (Mode == ExternalThirdMode.Farm)
                {
                    // A single selected read-only item disables delete.
                    if (CurrentItems.SelectedItems.Count == 1)
                    {
                        if (CurrentItems.SelectedItems[0].IsReadOnly)
                        {
                            e.CanExecute = false;
                        }
                    }
                    else
                    {
                        // With nothing selected, an editable current item keeps delete as it was.
                        // With nothing selected and no current item, the loop finds nothing and
                        // delete is disabled.
                        if (CurrentItems.SelectedItems.Count == 0 && CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsReadOnly)
                        {
                            return;
                        }

                        // With several selected items, one editable item is enough to keep delete.
                        // For example, two read-only items disable it.
                        foreach (InputExternalThird.ExternalThirdView item in CurrentItems.SelectedItems)
                        {
                            if (!item.IsReadOnly)
                            {
                                return;
                            }
                        }

                        e.CanExecute = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks required fields for the current Mode, using the farm-group resource kind of
        /// function "23", and merges the findings into the event's result. Handled is true only
        /// when this check found violations.
        /// </summary>
        void ExternalThirdViewInstance_Validating(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Common.Third.ExternalThird.ExternalThird, InputExternalThird.ExternalThirdView> e)
        {
            BusinessResult validResult = new BusinessResult();
            ExternalThirdRule rule = new ExternalThirdRule();
            rule.CheckRequiredFields(e.EntityView.UpdatingEntity, Mode, FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "23").FarmGroupResourceKind, validResult);
            e.BusinessResult.Merge(validResult);

            e.Handled = validResult.HasViolations();
        }

        protected override ExternalThirdDeleteManager CreateDeleteManager()
        {
            return new ExternalThirdDeleteManager(this);
        }

        void LookupCompany_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            // Preselects every company id in the filter, whatever the trigger.
            e.Params.SelectedKeys = new HashSet<Guid>(Filter.CompanyIds);
            if (e.FilterParams != null)
            {
                // Typed lookup text is loaded by code. Otherwise, a CurrentItemChanged trigger
                // loads nothing.
                e.Params.LoadingLevel = Common.LoadingLevel.FROM_CODE;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == Windows.Controls.InitializeTrigger.CurrentItemChanged)
                {
                    e.Params.LoadingLevel = Common.LoadingLevel.NONE;
                }
            }
        }

        void LookupFarmGroup_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // Without a current item, the event is marked handled and no parameters are set.
            if (CurrentItems.CurrentItem != null)
            {
                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = Common.LoadingLevel.FROM_CODE;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else if (e.CurrentTrigger == Windows.Controls.InitializeTrigger.CurrentItemChanged)
                {
                    e.Params.LoadingLevel = Common.LoadingLevel.NONE;
                }

                if (CurrentItems.CurrentItem.Description.FarmGroupId.HasValue)
                {
                    // Only the current item's farm group is preselected, and choices are limited
                    // to Filter.FarmGroupIds.
                    e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.Description.FarmGroupId.Value };
                }

                e.Params.FarmGroupIds = Filter.FarmGroupIds;
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override List<Common.Third.ExternalThird.ExternalThird> LoadData(Enum infoLevels, out BusinessResult businessResult)
        {
            // This cast requires infoLevels to be an ExternalThirdInfoLevels value; another enum
            // type throws InvalidCastException.
            ExternalThirdInfoLevels externalThirdInfoLevels = (ExternalThirdInfoLevels)infoLevels;
            businessResult = new BusinessResult();
            ExternalThirdCollection loadedExternalThirds = null;
            // Si il faut charger les données.
            if (ExternalThirdInfoLevels.EXTERNAL_THIRD_COLLECTION == (ExternalThirdInfoLevels.EXTERNAL_THIRD_COLLECTION & externalThirdInfoLevels))
            {
                // Filter must be set before loading; a null Filter stops here.
                ParameterHelper.CheckNullParameter(Filter, "Filter");
                ExternalThirdFilter filterExternalThird = new ExternalThirdRule().InitializeExternalThirdFilter(Filter, Mode, Common.BusinessFilter.FilterInfoLevels.PV_ALL);

                // Requests standard information and cities for each matching record.
                loadedExternalThirds = ServiceProviderHelper<IInputExternalThirdService>.Instance.LoadExternalThirds(filterExternalThird, ExternalThirdInfoLevels.EXTERNAL_THIRD_STANDARD_INFORMATION | ExternalThirdInfoLevels.EXTERNAL_THIRD_CITIES, out businessResult);
            }
            return loadedExternalThirds;
        }

        void ExternalThirdViewInstance_Initialized(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Common.Third.ExternalThird.ExternalThird, InputExternalThird.ExternalThirdView> e)
        {
            // Entity updates leave the read-only state as it was; only other triggers recompute
            // it.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.EntityUpdated)
            {
                return;
            }

            switch (Mode)
            {
                case ExternalThirdMode.Company:
                    // Company mode: the item is editable only when function "22" exists and grants
                    // ReadWrite; a missing function or ReadOnly locks it.
                    Rights.Function farmGroupFunction = FunctionManager.Instance.GetFunction("22");
                    if (farmGroupFunction == null)
                    {
                        e.EntityView.IsReadOnly = true;
                    }
                    else
                    {
                        e.EntityView.IsReadOnly = farmGroupFunction.RightType != RightType.ReadWrite;
                    }
                    break;
                case ExternalThirdMode.Farm:
                    // SilotageSite and UnitType items are always read-only, whatever the rights.
                    if (e.EntityView.Description.Kind == ExternalThirdKind.SilotageSite || e.EntityView.Description.Kind == ExternalThirdKind.UnitType)
                    {
                        e.EntityView.IsReadOnly = true;
                        return;
                    }
                    // For other farm items, function "23" decides the same way function "22" does
                    // in company mode.
                    farmGroupFunction = FunctionManager.Instance.GetFunction("23");
                    if (farmGroupFunction == null)
                    {
                        e.EntityView.IsReadOnly = true;
                    }
                    else
                    {
                        e.EntityView.IsReadOnly = farmGroupFunction.RightType != RightType.ReadWrite;
                    }
                    break;
                case ExternalThirdMode.None:
                    // Mode must be set before any entity is initialized, since None throws here.
                    // Any unlisted mode makes the item read-only.
                    throw new Exception("ExternalThirdMode must be informed!");
                default:
                    e.EntityView.IsReadOnly = true;
                    break;
            }
        }

        void ExternalThirdViewInstance_SetDefaultValues(object sender, Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.ExternalThird.ExternalThird, InputExternalThird.ExternalThirdView> e)
        {
            // Starts from the filter's default farm group, which is replaced by
            // _creatingFarmGroupId when one was passed.
            Guid defaultFarmGroup = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(Filter);

            if (_creatingFarmGroupId != Guid.Empty)
            {
                defaultFarmGroup = _creatingFarmGroupId;
            }

            // A fresh, unchanged ThirdKind is passed as the last argument, together with the user
            // function, the licence country and the default company.
            Common.Third.ThirdKind ApplicationDescription = new Common.Third.ThirdKind();
            ExternalThirdRule.InitializeDefaultValues(e.NewEntity, Mode, PVContextManager.GetUserInfoFunction(), ClientContext.Current.InstalledLicence.Country, defaultFarmGroup, DefaultFilterSettingsHelper.GetDefaultCompanyId(Filter), ApplicationDescription);
        }

        private ExternalThirdInfoLevels CalculateExternalThirdInfoLevels()
        {
            // Collection, standard information and cities, passed to UpdateExternalThird when
            // saving a modified record.
            return ExternalThirdInfoLevels.EXTERNAL_THIRD_COLLECTION | ExternalThirdInfoLevels.EXTERNAL_THIRD_STANDARD_INFORMATION | ExternalThirdInfoLevels.EXTERNAL_THIRD_CITIES;
        }
        #endregion

        #region resource

        /// <summary>
        /// Registers Mode as a view value under the name "Mode", the name the DependOn attributes
        /// refer to.
        /// </summary>
        public static ViewValueProperty<ListOfEntities<Common.Third.ExternalThird.ExternalThird>, InputExternalThirdModule, ExternalThirdMode> ModeProperty = new ViewValueProperty<ListOfEntities<Common.Third.ExternalThird.ExternalThird>, InputExternalThirdModule, ExternalThirdMode>("Mode");

        #endregion
    }
}
