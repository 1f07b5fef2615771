/*
 * Manages an editable list of sheet categories: it loads them from the input sheet category
 * service, fills default values on new rows, limits when Delete is enabled and writes changes when
 * the module manager saves. The constructor connects four handlers, and they only run once it has
 * finished. One of them is attached to a shared view instance, so a static field tracks which
 * module currently owns that subscription. On save, pending deletions go first through
 * SheetCategoryDeleteManager, then the current item is added or updated. Results from every step
 * are merged into one result that decides success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Core.Map.InputSheetCategory;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Map
{
    public class InputSheetCategoryModule : UIListModule<SheetCategory, SheetCategoryView>
    {
        // Module currently attached to the shared view instance's SetDefaultValues event.
        private static InputSheetCategoryModule _defaultValuesModule;

        #region constructeur

        public InputSheetCategoryModule()
            : base(UIListModuleOptions.ItemSaveMode,
            UIModuleBaseOptions.ValidationScopeStable)
        {
            // Save work happens in this handler rather than in an override, so it runs whenever
            // the manager executes its save command.
            Manager.SaveExecuted += Manager_SaveExecuted;

            // SheetCategoryViewInstance is reached through the type, so it is shared by every
            // module. Removing the previous module's handler first keeps exactly one subscriber,
            // so default values are not set once per module ever created.
            if (_defaultValuesModule != null)
            {
                SheetCategoryView.SheetCategoryViewInstance.SetDefaultValues -= _defaultValuesModule.SheetCategoryViewInstance_SetDefaultValues;
            }
            _defaultValuesModule = this;
            SheetCategoryView.SheetCategoryViewInstance.SetDefaultValues += SheetCategoryViewInstance_SetDefaultValues;

            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
        }
        #endregion constructeur

        #region Events
        /// <summary>
        /// Only the Delete command is changed here; the decision for every other command is left as
        /// it came in.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object? sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                // Delete is enabled if at least one selected item has IsCurrentDomain equal to 0.
                // With selected values 1 and 0 it is enabled; with all 1, or with nothing
                // selected, FirstOrDefault returns null and it is disabled.
                if (CurrentItems.SelectedItems.FirstOrDefault(item => item.IsCurrentDomain == 0) != null)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// Runs when the shared view creates a new entity and seeds it using the current client
        /// domain id. Rule violations are raised instead of being returned.
        /// </summary>
        private void SheetCategoryViewInstance_SetDefaultValues(object? sender, EntityInstancePropertySetDefaultValuesEventArgs<SheetCategory, SheetCategoryView> e)
        {
            var businessResult = new BusinessResult();
            var rule = new SheetCategoryRule();
            rule.InitializeSheetCategoryDefaultValues(e.NewEntity, ClientContext.Current.DomainId, businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        private void Manager_SaveExecuted(object? sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            // The out parameter replaces the empty result from the line above, so deletion
            // violations become the starting point that the save results are merged into.
            if (DeletedEntities.Count > 0)
            {
                SheetCategoryDeleteManager deleteManager = new SheetCategoryDeleteManager(this);
                deleteManager.TryDeleteEntities(out businessResult);
            }
            // Only the current item is added or updated; other rows are not examined by this
            // handler.
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    ServiceProviderHelper<IInputSheetCategoryService>.Instance.AddSheetCategory(CurrentItems.CurrentItem.Entity, out BusinessResult saveResult);
                    businessResult.Merge(saveResult);
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    ServiceProviderHelper<IInputSheetCategoryService>.Instance.UpdateSheetCategory(CurrentItems.CurrentItem.Entity, out BusinessResult saveResult);
                    businessResult.Merge(saveResult);
                }
            }
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
                e.Success = false;
            }
            // Success is true only when the delete, add and update steps together produced no
            // violations.
            e.Success = !businessResult.HasViolations();
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object? sender, DeleteRequestMessageEventArgs<SheetCategoryView> e)
        {
            SheetCategoryDeleteManager deleteManager = new SheetCategoryDeleteManager(this);
            // The message shown before a delete is built by the same delete manager that performs
            // the deletion.
            e.Message = deleteManager.GetDeleteRequestMessage(false);

        }
        #endregion Events

        #region Methodes
        /// <summary>
        /// Loads every sheet category through the service. The list is refilled only when there are
        /// no violations; otherwise the violations are raised and the current entities stay as they
        /// were.
        /// </summary>
        public void LoadData()
        {
            var sheetCategories = ServiceProviderHelper<IInputSheetCategoryService>.Instance.LoadSheetCategories(out BusinessResult businessResult);
            if (!businessResult.HasViolations())
            {
                CurrentEntities.LoadFrom(sheetCategories);
            }
            else
            {
                ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Relies on Add making the new row the current item, because the next lines initialize
        /// CurrentItem.Entity with the domain defaults.
        /// </summary>
        public void NewSheetCategory(SheetCategoryFooterNotifierEventArgs eventArgs)
        {
            CurrentItems.Add();

            var businessResult = new BusinessResult();
            var rule = new SheetCategoryRule();
            rule.InitializeSheetCategoryDefaultValues(CurrentItems.CurrentItem.Entity, ClientContext.Current.DomainId, businessResult);

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        #endregion Methodes
    }
}
