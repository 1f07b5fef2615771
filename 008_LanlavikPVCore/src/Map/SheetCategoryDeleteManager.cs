/*
 * Delete manager for sheet categories: it keeps only rows from the current client domain, records
 * their names for messages and removes the ids through the input sheet category service.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Core.Map.InputSheetCategory;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{
    public class SheetCategoryDeleteManager : EntityDeleteManager<SheetCategory, SheetCategoryView, Guid>
    {
        public SheetCategoryDeleteManager(UIListModule<SheetCategory, SheetCategoryView> module) : base(module)
        {
            // The base class uses this path to find its delete messages.
            DeleteMessagesPath = "Core.Map.Config.SheetCategory";
        }

        protected override string GetName(SheetCategoryView view)
        {
            // The view's Name is the text that delete messages use to identify a category.
            return view.Name;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // All ids go to the service in a single call, and its result is handed back through
            // the out parameter.
            ServiceProviderHelper<IInputSheetCategoryService>.Instance.DeleteSheetCategories(ids, out businessResult);
        }

        protected override void UpdateEntityView(SheetCategoryView view)
        {
            // A null view adds nothing, so NameList holds only names of real views.
            if (view != null)
            {
                NameList.Add(view.Name);
            }
        }

        protected override List<SheetCategoryView> FilterItemsToDelete(List<SheetCategoryView> deletedItems)
        {
            // Keeps only items whose DomainId equals the current client domain. Example: items in
            // domains D, D and E with current domain D leaves two items.
            return deletedItems.FindAll(item => item.DomainId == ClientContext.Current.DomainId);
        }
    }
}
