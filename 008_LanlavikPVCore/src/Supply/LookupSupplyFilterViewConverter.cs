/*
 * Turns a LookupSupplyFilterView bound in WPF into its SupplyCategoriesForTreeView list,
 * rebuilding that list first when a category or kind filter is set; ConvertBack throws, so binding
 * back is not supported.
 */
using Lanlavik.PV.Common.Supply;
using System;
using System.Globalization;
using System.Windows.Data;
using Lanlavik.PV.Common;

 
namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// pour modifier le cache des catégories à afficher
    /// </summary>
    public class LookupSupplyFilterViewConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LookupSupplyFilterView lookupSupplyFilterView = value as LookupSupplyFilterView;
            if (lookupSupplyFilterView == null)
            {
                // A null value or one of another type gives the binding null.
                return null;
            }
            // When both filters are None, the list is returned as it already stands, without being
            // rebuilt.
            if (lookupSupplyFilterView.SupplyCategoriesToDisplay != SupplyCategories.None
               || lookupSupplyFilterView.SupplyKindsToDisplay != SupplyKinds.None) { 
                   lookupSupplyFilterView.SetSupplyCategoriesForTreeView();
            }
            return lookupSupplyFilterView.SupplyCategoriesForTreeView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
  
    }
}
