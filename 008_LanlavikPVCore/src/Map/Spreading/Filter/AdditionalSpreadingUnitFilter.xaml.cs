/*
 * Binds the xAreaFilter child's data context to the Area of the current item while this control is
 * loaded, and removes that binding when it unloads.
 */
using Lanlavik.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Interaction logic for AdditionalSpreadingUnitFilter.xaml
    /// </summary>
    public partial class AdditionalSpreadingUnitFilter : Windows.UIControl
    {
        public AdditionalSpreadingUnitFilter()
        {
            InitializeComponent();
            Loaded += AdditionalSpreadingUnitFilter_Loaded;
            Unloaded += AdditionalSpreadingUnitFilter_Unloaded;
        }

        private void AdditionalSpreadingUnitFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The link path is resolved against this control's data context, which must expose a
            // CurrentItem with an Area. Loaded can fire more than once, so each load sets the
            // binding again.
            DataLinkOperations.SetBinding(xAreaFilter, DataContextProperty, new DataLink("CurrentItem.Area"));
        }

        private void AdditionalSpreadingUnitFilter_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the Loaded binding, so a detached child stops following the item.
            DataLinkOperations.ClearBinding(xAreaFilter, DataContextProperty);
        }
    }
}
