/*
 * Manages the list of sheet data sources. It loads them through ISheetDataSourceService and sends
 * adds, updates and deletes back to that service on save, then notifies listeners. OriginCall is
 * shared state: AddSheetDataSource sets it before a row is added, and it then seeds the new
 * entity's defaults, feeds the format lookup's parameters and decides
 * LookupDataSourceFormatRightType. A deletion is refused as a whole when the service delete fails
 * its check.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    public class InputSheetDataSourceModule : PVModule<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, InputSheetDataSource.SheetDataSourceView>
    {

        /// <summary>
        /// Origin call
        /// </summary>
        public static readonly ViewValueProperty<InputSheetDataSourceModule, Nullable<Lanlavik.PV.Common.Map.SheetBusinessKindType>> OriginCallProperty = new ViewValueProperty<InputSheetDataSourceModule, Nullable<Lanlavik.PV.Common.Map.SheetBusinessKindType>>("OriginCall");

        /// <summary>
        /// Origin call
        /// </summary>
        public Nullable<Lanlavik.PV.Common.Map.SheetBusinessKindType> OriginCall
        {
            get
            {
                return GetValue(OriginCallProperty);
            }
            set
            {
                SetValue(OriginCallProperty, value);
            }
        }

        ///<inheritdoc />
        public InputSheetDataSourceModule() : base(Lanlavik.Windows.Data.UIListModuleOptions.ItemSaveMode, Lanlavik.Windows.Data.UIModuleBaseOptions.ValidationScopeStable)
        {
            // The format lookup and default value handlers read OriginCall, so it must be set
            // before the lookup opens or a row is added.
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;
            LookupDataSourceFormatModule.LookupEvents[InputSheetDataSource.SheetDataSourceView.FormatProperty].Initialize += this.InputSheetDataSourceModule_Initialize;
            InputSheetDataSource.SheetDataSourceView.SheetDataSourceViewInstance.SetDefaultValues += this.SheetDataSourceViewInstance_SetDefaultValues;
            CurrentItemsProperty.PreviewDeleteItems += this.CurrentItemsProperty_PreviewDeleteItems;
        }

        /// PreviewDeleteItems gestion des contraintes fonctionnelles avant suppression : On supprime tout ou RIEN
        private void CurrentItemsProperty_PreviewDeleteItems(object sender, Windows.Data.PropertyDescription.PreviewDeleteItemsEventArgs<InputSheetDataSource.SheetDataSourceView> e)
        {
            // Items that are not already editing are put into edit mode before their
            // UpdatingEntity is sent to the service.
            foreach (InputSheetDataSource.SheetDataSourceView item in e.DeleteItems)
            {
                if (!item.IsEditing)
                    item.BeginEdit();
            }
            // The service gets the list view's selected items rather than e.DeleteItems, and
            // deletes them all in one call.
            BusinessResult resultForSDSSupress = this.InstanceOf<ISheetDataSourceService>().Delete(e.ListView.SelectedItems.Select(item => item.UpdatingEntity).ToList());
            bool noError = this.CheckBusinessResult(resultForSDSSupress);
            if (!noError)
            {
                // Marking the event handled when the check fails is how the all-or-nothing
                // deletion is refused.
                e.Handled = true;
                return;
            }
        }

        private void InputSheetDataSourceModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupDataSourceFormatParams> e)
        {
            // The value is copied only when OriginCall is set, so a null OriginCall leaves the
            // lookup parameters unchanged.
            if (this.OriginCall != null)
                e.Params.OriginCall = this.OriginCall.Value;
        }

        private void SheetDataSourceViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, InputSheetDataSource.SheetDataSourceView> e)
        {
            // SheetDataSourceRule fills the new entity's defaults from OriginCall, which may be
            // null.
            SheetDataSourceRule.InitDefaultValues(e.NewEntity, this.OriginCall);
        }

        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource> deleteEntities = new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>();
            List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource> addEntities = new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>();
            List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource> updateEntities = new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>();

            if (this.DeletedEntities.Count > 0)
                deleteEntities.AddRange(this.DeletedEntities);
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdded)
                addEntities.Add(this.CurrentItems.CurrentItem.Entity);
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsModified)
                updateEntities.Add(this.CurrentItems.CurrentItem.Entity);
            // The notification lists are new lists filled from the module's added, modified and
            // deleted collections before any service call runs.
            Lanlavik.PV.Core.Map.SheetDataSourceNotifierEventArgs eventArgsNotify = new Lanlavik.PV.Core.Map.SheetDataSourceNotifierEventArgs(new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>(), new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>(), new List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>());
            eventArgsNotify.Added.AddRange(this.AddedEntities);
            eventArgsNotify.Updated.AddRange(this.ModifiedEntities);
            eventArgsNotify.Deleted.AddRange(this.DeletedEntities);
            // Each service call runs only when its collection is non-empty. All results merge into
            // one BusinessResult, so a failing add does not stop the update or delete calls.
            if (this.AddedEntities.Count > 0)
                businessResult.Merge(this.InstanceOf<ISheetDataSourceService>().Add(this.AddedEntities));
            if (this.ModifiedEntities.Count > 0)
                businessResult.Merge(this.InstanceOf<ISheetDataSourceService>().Update(this.ModifiedEntities));
            if (this.DeletedEntities.Count > 0)
                businessResult.Merge(this.InstanceOf<ISheetDataSourceService>().Delete(this.DeletedEntities));
            // The save fails only when the check rejects the result and it also has violations.
            // For example, a failed check with no violations still sets Success to true and
            // notifies listeners.
            if (!this.CheckBusinessResult(businessResult) && businessResult.HasViolations())
            {
                e.Success = false;
                return;
            }
            e.Success = true;
            // Listeners registered under the sheet data source notifier description get the added,
            // updated and deleted lists only after a successful save.
            this.InstanceFor<Lanlavik.ComponentModel.UINotifier<Lanlavik.PV.Core.Map.SheetDataSourceNotifierEventArgs>>(Lanlavik.PV.Core.Map.MapDataChangedNotifierDescriptions.SheetDataSourceNotifierDescription).Notify(eventArgsNotify);
        }

        internal void AddSheetDataSource(Lanlavik.PV.Common.Map.SheetBusinessKindType sheetBusinessKindType)
        {
            // OriginCall is set before the add, so the default value handler can initialise the
            // new row from this kind.
            this.SetValue(InputSheetDataSourceModule.OriginCallProperty, sheetBusinessKindType);
            this.CurrentItems.Add();
        }

        /// <summary>
        /// Lookup right Type for Origincall
        /// </summary>
        public Lanlavik.Rights.RightType LookupDataSourceFormatRightType
        {
            get
            {
                // Read is returned only for an Actions origin whose current item has the CSV
                // format. For example, Actions with Shapefile, or Actions with no current item,
                // gives Write.
                if (OriginCall != null && OriginCall.Value == Lanlavik.PV.Common.Map.SheetBusinessKindType.Actions && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.Format == Lanlavik.PV.Common.Map.DataSourceFormat.CSV)
                {
                    return Lanlavik.Rights.RightType.Read;
                }
                return Lanlavik.Rights.RightType.Write;
            }
        }

        /// <summary>
        /// Load data
        /// </summary>
        public bool LoadData()
        {
            // When the check passes, a null value loads nothing but still returns true. When it
            // fails, the method returns false and leaves CurrentEntities unchanged.
            BusinessResult<List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>> businessResult = this.InstanceOf<ISheetDataSourceService>().Load();
            if (this.CheckBusinessResult(businessResult))
            {
                if (businessResult.Value != null)
                    this.CurrentEntities.LoadFrom(businessResult.Value);
                return true;
            }
            return false;
        }
    }
}
