using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// Represents the <see cref="LookupSheetCategory"/> UI module
    /// </summary>
    public class LookupSheetCategoryModule : UICustomLookupModule<LookupSheetCategoryModule, LookupSheetCategory, Guid, LookupSheetCategoryFilter>
    {
        /// <summary>Gets the AddSheetCategoryCommand.</summary>
        public static readonly ViewCommandProperty<LookupSheetCategoryModule> AddSheetCategoryCommandProperty = new ViewCommandProperty<LookupSheetCategoryModule>(
            "AddSheetCategoryCommand",
            AddSheetCategoryCommandProperty_Execute);

        /// <summary>Gets the AddSheetCategoryCommand.</summary>
        public ViewCommand AddSheetCategoryCommand
        {
            get
            {
                return GetValue(AddSheetCategoryCommandProperty);
            }
        }

        /// <summary>Executes the AddSheetCategoryCommand.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private static void AddSheetCategoryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSheetCategoryModule> e)
        {
            //on raise un evenement pour la fenêtre / le footer notifier correspondant a cette arborescence.
            var args = new SheetCategoryFooterNotifierEventArgs()
            {
                NotifierLevel = FooterNotifierLevel.LevelNew
            };
            // The footer is told first, at LevelNew, so a listener can set CancelAdd before any
            // dialog opens.
            e.EntityView.InstanceFor<Lanlavik.ComponentModel.UINotifier<SheetCategoryFooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetCategoryFooterNotifierDescription).Notify(args);

            // A listener that set CancelAdd suppresses the dialog, and so the second notification
            // too.
            if (!args.CancelAdd) // si on a pas deja annuler l'action via le footer
            {
                //Ouvrir la fenetre de création de sous arborescence
                var sheetModule = new InputSheetCategoryModule();
                // The same args object is handed to the input module, so whatever the footer put
                // on it can seed the new category.
                sheetModule.NewSheetCategory(args);

                var control = new Config.SheetCategory.InputSheetCategoryDetailControl();
                // The detail control binds to the module's current items, which is where the saved
                // id is read back from below.
                control.DataContext = sheetModule.CurrentItems;

                var dialog = new PV.Common.UIModalForm(sheetModule, control, ApplicationResources.Instance.GetString("Core.Map.Config.SheetCategory.InputSheetCategoryForm.NewSheetCategoryTitle"));
                // Both checks are needed: Ok alone does not prove a save, and an empty id means no
                // category was created, so Saved is only raised with a real id.
                if ((dialog.ShowDialog() == DialogResult.Ok)
                    && sheetModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                {
                    // Alimenter le lookup avec l'élément crée dans la fenetre modale

                    //on raise un evenement pour la fenêtre / le footer notifier correspondant a cette arborescence.
                    args.NotifierLevel = FooterNotifierLevel.Saved;
                    // AddedEntityId is set before the second notify so listeners can select the
                    // new category in the lookup.
                    args.AddedEntityId = sheetModule.CurrentItems.CurrentItem.Id;
                    //on raise un evenement pour la fenêtre / le footer notifier correspondant a cette arborescence.
                    e.EntityView.InstanceFor<Lanlavik.ComponentModel.UINotifier<SheetCategoryFooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetCategoryFooterNotifierDescription).Notify(args);
                }
            }
        }
    
        /// <summary>Loads the entities.</summary>
        /// <returns>List of entities.</returns>
        protected override IEnumerable<LookupSheetCategory> LoadEntities()
        {
            var dataProvider = InstanceFor<LookupSheetCategoryDataProvider>(LookupSheetCategoryDataProvider.Description);

            // Params.Entity is the filter, so its excluded ids apply to this list as well.
            IEnumerable<LookupSheetCategory> entities = dataProvider.GetEntities(this.Params.Entity, out var businessResult);

            if (businessResult.HasViolations())
            {
                // Violations are raised rather than returned, so a failed load never yields a
                // partial list here.
                ThrowBusinessResult(businessResult);
            }

            return entities;
        }

        /// <summary>Loads the entity from identifier.</summary>
        /// <param name="key">The key.</param>
        /// <returns>The entity.</returns>
        protected override LookupSheetCategory KeyToEntity(Guid key)
        {
            // Fetches a single category by key without going through the filtered list, so an
            // excluded id can still be turned into an entity.
            return InstanceFor<LookupSheetCategoryDataProvider>(LookupSheetCategoryDataProvider.Description).GetEntity(key);
        }

        /// <summary>Gets the string used for display the entity.</summary>
        /// <param name="view">The item to display.</param>
        /// <returns>The string used for display the entity.</returns>
        protected override string ViewToText(EntityViewBase<LookupSheetCategory> view)
        {
            return view.Entity.Name;
        }
    }
}
