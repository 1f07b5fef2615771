/*
 * Lets a user edit a list of input sheets: it loads the sheets and checks the right link levels
 * they use, and it sets the filters of the business-kind, data-source and right-link-level lookups
 * from the current sheet's business kind. When the business kind id changes, it copies that kind's
 * data onto the sheet and picks a default data source and right link level. Footer notifiers
 * answer whether sub-functions may run and write newly created ids into the current sheet. On
 * save, the service receives the deletions, the added sheet or the updated sheet, and on success a
 * data-changed notifier reports all three lists.
 */
namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.Data.Internal;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
    using Lanlavik.PV.Core.Map.Config.SheetBusinessKind;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Lookups.Internal;
    using Lanlavik.Windows.Rights;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Module over Sheet entities shown through SheetView rows; CurrentItems holds the rows and
    /// CurrentItem is the row being edited.
    /// </summary>
    public class InputSheetModule : PVModule<Sheet, SheetView>
    {
        public InputSheetModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Runs after the base save command; the handler decides which service call to make.
            Manager.SaveExecuted += this.Manager_SaveExecuted;

            // The three lookup events share one handler name; overload resolution binds each to
            // the InputSheetModule_Initialize overload whose filter type matches that lookup's
            // event arguments.
            LookupSheetBusinessKindModule.LookupEvents[SheetBusinessKindView.IdProperty].Initialize += this.InputSheetModule_Initialize;
            LookupSheetDataSourceModule.LookupEvents[SheetView.SheetDataSourceProperty].Initialize += this.InputSheetModule_Initialize;
            LookupSheetRightLinkLevelModule.LookupEvents[SheetView.RightLinkLevelProperty].Initialize += this.InputSheetModule_Initialize;

            // Fires on any SheetBusinessKindView id change, including the one made by the
            // business-kind footer notifier below.
            SheetBusinessKindView.IdProperty.Changed += this.IdProperty_Changed;
            SheetView.SheetViewInstance.SetDefaultValues += this.SheetViewInstance_SetDefaultValues;
            CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage;
            // Each scale handler clears violations stored on the other bound, so a violation
            // raised against the other bound does not stay once this one changes.
            SheetView.MinScaleProperty.Changing += this.MinScaleProperty_Changing;
            SheetView.MaxScaleProperty.Changing += this.MaxScaleProperty_Changing;

            // Both notifiers are resolved by description, and the handlers tell the notification
            // phases apart by NotifierLevel.
            this.InstanceFor<UINotifier<FooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetBusinessKindFooterNotifierDescription).Notified += this.InputSheetModule_SBK_Notified;
            this.InstanceFor<UINotifier<SheetDataSourceFooterNotifierEventArgs>>(LookupSheetDataSourceFooterNotifierDescription.Description).Notified += this.InputSheetModule_SDS_Notified;
        }

        /// <summary>
        /// Relies on a current item with a business kind whenever a QuerySubFunction or
        /// ModificationLevel notification arrives.
        /// </summary>
        private void InputSheetModule_SDS_Notified(object sender, SheetDataSourceFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel == FooterNotifierLevel.QuerySubFunction)
            {
                SheetBusinessKindView sheetBusinessKindView = this.CurrentItems.CurrentItem.SheetBusinessKind;
                // Sub-function allowed only if the creation right on function "10544" holds and
                // the business kind type is Multiple or Both; a Single kind always gets false.
                e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "10544") &&
                               (sheetBusinessKindView.SheetBusinessKindType == SheetBusinessKindType.Multiple || sheetBusinessKindView.SheetBusinessKindType == SheetBusinessKindType.Both);
            }
            else if (e != null && e.NotifierLevel == FooterNotifierLevel.ModificationLevel)
            {
                // Starts an edit only if none is open, so that setting the new data source marks
                // the row as changed.
                if (!this.CurrentItems.CurrentItem.IsEditing)
                {
                    (this.CurrentItems.CurrentItem as OwnedEditableObjectBase).BeginEdit();
                }

                // AddedEntityId is the id of the data source created from the footer.
                this.CurrentItems.CurrentItem.SheetDataSource = e.AddedEntityId;
            }
        }

        private void InputSheetModule_SBK_Notified(object sender, FooterNotifierEventArgs e)
        {
            // CreationLevel notifications and null arguments are ignored.
            if (e != null && e.NotifierLevel != FooterNotifierLevel.CreationLevel)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.QuerySubFunction:
                        // Sub-function allowed only when function "48" grants RightType.All.
                        e.CanExecute = FunctionManager.Instance.GetFunction("48").RightType == Lanlavik.Rights.RightType.All;
                        return;
                    case FooterNotifierLevel.ModificationLevel:
                        (this.CurrentItems.CurrentItem.SheetBusinessKind as OwnedEditableObjectBase).BeginEdit();
                        // Setting the id raises IdProperty_Changed, which then copies the new
                        // business kind's data onto the sheet.
                        this.CurrentItems.CurrentItem.SheetBusinessKind.Id = e.AddedEntityId;
                        break;
                }
            }
        }

        private void InputSheetModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetRightLinkLevelFilter> e)
        {
            // Filters are set only when filter parameters are supplied or when the lookup module
            // is entered; other triggers keep the existing parameters.
            if (e.FilterParams != null || e.CurrentTrigger == InitializeTrigger.ModuleEntering)
            {
                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SheetBusinessKind != null)
                {
                    // Restricts the right link levels to those linked to the current sheet's
                    // business kind kind; with no current item or business kind, the filter is
                    // left as is.
                    e.Params.LoadingLevel = LoadingLevel.SheetBusinessKindLinks;
                    e.Params.SheetBusinessKindKind =
                        this.CurrentItems.CurrentItem.SheetBusinessKind.SheetBusinessKindKind;
                }
            }
        }

        private void InputSheetModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetDataSourceFilter> e)
        {
            if (e.FilterParams != null || e.CurrentTrigger == InitializeTrigger.ModuleEntering)
            {
                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SheetBusinessKind != null)
                {
                    // The data-source filter is built from the business kind's UpdatingEntity, the
                    // same source IdProperty_Changed uses through GetFilterFor.
                    LookupSheetDataSourceDataProvider.InitFilterFor(e.Params, this.CurrentItems.CurrentItem.SheetBusinessKind.UpdatingEntity);
                }
            }
        }

        private void InputSheetModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetBusinessKindFilter> e)
        {
            if (e.FilterParams != null || e.CurrentTrigger == InitializeTrigger.ModuleEntering)
            {
                // The business-kind lookup always asks for IsMultiple kinds.
                e.Params.IsMultiple = true;
            }
        }

        private void MinScaleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Sheet, SheetView, Nullable<int>> e)
        {
            // Indexes the violations by property name; a null entry means that bound has no
            // violation to clear.
            if (e.EntityView.PropertiesViolations["MaxScale"] != null)
                    SheetView.MaxScaleProperty.ClearViolations(e.EntityView);
        }

        private void MaxScaleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Sheet, SheetView, Nullable<int>> e)
        {
            if (e.EntityView.PropertiesViolations["MinScale"] != null)
                SheetView.MinScaleProperty.ClearViolations(e.EntityView);
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SheetView> e)
        {
            // SheetDeleteManager works on this module, so the message reflects the module's
            // current state.
            SheetDeleteManager cSheetDeleteManager = new SheetDeleteManager(this);
            e.Message = cSheetDeleteManager.GetDeleteRequestMessage(false);
        }

        private void SheetViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Sheet, SheetView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            // Default values are applied to each new entity; any violation is thrown through
            // ThrowBusinessResult.
            SheetRule.InitializeDefaultValues(e.NewEntity, businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SheetBusinessKind, SheetBusinessKindView, Guid> e)
        {
            // e.CurrentValue is the new business kind id; the lookup provider returns its
            // descriptive data.
            LookupSheetBusinessKind lookupSheetBusinessKind =
                this.InstanceFor<LookupSheetBusinessKindDataProvider>(
                    LookupSheetBusinessKindDataProvider.Description).GetEntity(e.CurrentValue);

            if (lookupSheetBusinessKind == null)
            {
                // An unknown id leaves the sheet unchanged.
                return;
            }

            // An existing name is kept; only a blank name is generated.
            if (string.IsNullOrEmpty(this.CurrentItems.CurrentItem.Name))
            {
                // The names include the current row's own empty name; FindAvailableName derives a
                // name from the business kind name that fits among them.
                IEnumerable<string> sheetNames = this.CurrentItems.Select(items => items.Name);
                this.CurrentItems.CurrentItem.Name = new CommonRule().FindAvailableName(lookupSheetBusinessKind.Name, sheetNames);
            }

            // Scales are copied both onto the sheet and onto its business kind, so the sheet
            // starts with the kind's range.
            this.CurrentItems.CurrentItem.MinScale = lookupSheetBusinessKind.MinScale;
            this.CurrentItems.CurrentItem.MaxScale = lookupSheetBusinessKind.MaxScale;
            this.CurrentItems.CurrentItem.SheetBusinessKind.IsMultiple = lookupSheetBusinessKind.IsMultiple;
            this.CurrentItems.CurrentItem.SheetBusinessKind.MaxScale = lookupSheetBusinessKind.MaxScale;
            this.CurrentItems.CurrentItem.SheetBusinessKind.MinScale = lookupSheetBusinessKind.MinScale;
            this.CurrentItems.CurrentItem.SheetBusinessKind.Name = lookupSheetBusinessKind.Name;
            this.CurrentItems.CurrentItem.SheetBusinessKind.SheetBusinessKindKind = lookupSheetBusinessKind.SheetBusinessKindKind;
            this.CurrentItems.CurrentItem.SheetBusinessKind.SheetBusinessKindType = lookupSheetBusinessKind.SheetBusinessKindType;
            this.CurrentItems.CurrentItem.SheetBusinessKind.IsNameable = lookupSheetBusinessKind.IsNameable;

            // The filter depends on the business kind fields set just above, so this must come
            // after them.
            LookupSheetDataSourceFilter sheetDataSourceFilter = LookupSheetDataSourceDataProvider.GetFilterFor(this.CurrentItems.CurrentItem.SheetBusinessKind.UpdatingEntity);
            LookupSheetDataSource lookupSheetDataSource = this.InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description).GetEntities(sheetDataSourceFilter, out BusinessResult _).FirstOrDefault();

            // If no data source matches, the previous SheetDataSource value stays.
            if (lookupSheetDataSource != null)
            {
                this.CurrentItems.CurrentItem.SheetDataSource = lookupSheetDataSource.Id;
            }

            LookupSheetRightLinkLevelFilter filter = new LookupSheetRightLinkLevelFilter
            {
                LoadingLevel = LoadingLevel.SheetBusinessKindLinks,
                SheetBusinessKindKind = this.CurrentItems.CurrentItem.SheetBusinessKind.SheetBusinessKindKind
            };

            List<LookupSheetRightLinkLevel> rightLinkLevels = new List<LookupSheetRightLinkLevel>(
                this.InstanceFor<LookupSheetRightLinkLevelDataProvider>(LookupSheetRightLinkLevelDataProvider.Description).GetEntities(filter, out BusinessResult _));


            // Example: for levels [A, OUProperty, Parcelle], a Single kind gets Parcelle and any
            // other type gets OUProperty; for [A, B], the first check fails and the sheet gets A;
            // for an empty list, RightLinkLevel is unchanged.
            if (rightLinkLevels.FirstOrDefault(rightLinkLevel => rightLinkLevel.RightLinkLevel == RightLinkLevel.OUProperty) != null)
            {
                // rightLinkLevels[0] below cannot fail here, because the OUProperty match proves
                // the list is not empty.
                if (this.CurrentItems.CurrentItem.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Single)
                {
                    // If Parcelle is missing from the list, the first level returned is taken.
                    this.CurrentItems.CurrentItem.RightLinkLevel = (int)(rightLinkLevels.FirstOrDefault(rightLinkLevel => rightLinkLevel.RightLinkLevel == RightLinkLevel.Parcelle) ?? rightLinkLevels[0]).RightLinkLevel;
                }
                else
                {
                    // First cannot throw, since the enclosing check found an OUProperty entry.
                    this.CurrentItems.CurrentItem.RightLinkLevel = (int)rightLinkLevels.First(rightLinkLevel => rightLinkLevel.RightLinkLevel == RightLinkLevel.OUProperty).RightLinkLevel;
                }
            }
            else if (rightLinkLevels.Count > 0)
            {
                this.CurrentItems.CurrentItem.RightLinkLevel = (int)rightLinkLevels[0].RightLinkLevel;
            }
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            // The three lists are filled before any service call, so the notification describes
            // what this save is sending.
            List<Sheet> deletedSheets = new List<Sheet>();
            List<Sheet> addedSheets = new List<Sheet>();
            List<Sheet> updatedSheets = new List<Sheet>();
            if (this.DeletedEntities.Count > 0)
            {
                deletedSheets.AddRange(this.DeletedEntities);
            }
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdded)
            {
                addedSheets.Add(this.CurrentItems.CurrentItem.Entity);
            }
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsModified)
            {
                updatedSheets.Add(this.CurrentItems.CurrentItem.Entity);
            }
            SheetDataChangedNotifierEventArgs sheetDataChangedNotifierEventArgs = new SheetDataChangedNotifierEventArgs(addedSheets, updatedSheets, deletedSheets);
            // Deletions come first: when any row was deleted, no add or update call is made in
            // this save, although the event arguments still list those sheets.
            if (this.DeletedEntities.Count > 0)
            {
                SheetDeleteManager cSheetDeleteManager = new SheetDeleteManager(this);
                cSheetDeleteManager.TryDeleteEntities(out businessResult);
            }
            else if (this.CurrentItems.CurrentItem.IsAdded)
            {
                // An added row is sent through AddSheet, and only a row that is not added reaches
                // UpdateSheet.
                ServiceProviderHelper<IInputSheetService>.Instance.AddSheet(this.CurrentItems.CurrentItem.Entity, out businessResult);
            }
            else if (this.CurrentItems.CurrentItem.IsModified)
            {
                ServiceProviderHelper<IInputSheetService>.Instance.UpdateSheet(this.CurrentItems.CurrentItem.Entity, out businessResult);
            }
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }

            // e.Success reports the result to the save command; the data-changed notification is
            // sent only on success.
            e.Success = !businessResult.HasViolations();
            if (e.Success)
            {
                this.InstanceFor<UINotifier<SheetDataChangedNotifierEventArgs>>(MapDataChangedNotifierDescriptions.SheetDataNotifierChangedDescription).Notify(sheetDataChangedNotifierEventArgs);
            }
        }

        /// <summary>
        /// Sheets are loaded at the basic filter level. Violations from the load call or from the
        /// lookup initialization block filling the list.
        /// </summary>
        public void LoadData()
        {
            // Loads every sheet with Basic info levels; the service returns violations through
            // businessResult.
            SheetCollection sheets = ServiceProviderHelper<IInputSheetService>.Instance.LoadSheets(new SheetFilter { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Basic }, out var businessResult);
            if (!businessResult.HasViolations())
            {
                // The lookup result replaces the load result, which held no violations if this
                // line runs.
                businessResult = this.InitializeLookups(sheets);
            }
            if (!businessResult.HasViolations())
            {
                // The list is filled only when both steps passed; on any violation it keeps its
                // previous contents.
                this.CurrentEntities.LoadFrom(sheets);
            }
            else
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Loads each right link level the sheets reference, at Minimum loading level; the entities
        /// are not kept here, and only the business result is returned.
        /// </summary>
        private BusinessResult InitializeLookups(SheetCollection sheets)
        {
            LookupSheetRightLinkLevelFilter rightLinkLevelFilter = new LookupSheetRightLinkLevelFilter { IdsToLoad = new HashSet<int>(), LoadingLevel = LoadingLevel.Minimum };

            foreach (Sheet sheet in sheets)
            {
                // Each id is added once; two sheets with the same level add one entry.
                if (!rightLinkLevelFilter.IdsToLoad.Contains(sheet.RightLinkLevel))
                {
                    rightLinkLevelFilter.IdsToLoad.Add(sheet.RightLinkLevel);
                }
            }

            this.InstanceFor<LookupSheetRightLinkLevelDataProvider>(LookupSheetRightLinkLevelDataProvider.Description).GetEntities(rightLinkLevelFilter, out BusinessResult businessResult);

            return businessResult;
        }

        public void NewSheet(SheetFooterNotifierEventArgs eventArgs)
        {
            // Reloads the sheets first, so the new row is added to a fresh list.
            this.LoadData();
            this.CurrentItems.Add();
            BusinessResult businessResult = new BusinessResult();
            // Defaults are applied to the new entity here as well as through SetDefaultValues; a
            // violation is thrown.
            SheetRule.InitializeDefaultValues(this.CurrentItems.CurrentItem.Entity, businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }
    }
}
