/*
 * Builds the fertilizer detail panel's synthesis tab only when that tab is first selected. While
 * the panel is loaded, it also focuses the xN text box and selects its text each time that box
 * loads. The handler is attached on Loaded and removed on Unloaded, so it lives only as long as
 * the panel is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    public partial class InputFertilizerDetailControl : Lanlavik.Windows.UIControl
    {
        public InputFertilizerDetailControl()
        {
            InitializeComponent();
            Loaded += InputFertilizerDetailControl_Loaded;
            Unloaded += InputFertilizerDetailControl_Unloaded;
            xFertilizerDetailTabControl.SelectionChanged += XFertilizerDetailTabControlSelectionChanged;
        }

        private void XFertilizerDetailTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change that only removes items has nothing to build.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var extendedTabItem = e.AddedItems[0] as ExtendedTabItem;

            // A tab that is not an ExtendedTabItem gives a null Name and is skipped, and the null
            // Content check makes later selections reuse the control already built.
            if (extendedTabItem?.Content is null && extendedTabItem?.Name == nameof(xSynthesisTabItem))
            {
                extendedTabItem.Content = new SynthesisControl.SynthesisControl();
            }
        }

        private void InputFertilizerDetailControl_Unloaded(object sender, RoutedEventArgs e)
        {
            xFertilizerComponentDataSetControl.xN.Loaded -= N_Loaded;
        }

        private void InputFertilizerDetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            xFertilizerComponentDataSetControl.xN.Loaded += N_Loaded;
        }
        
        private void N_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ExtendedTextBox textBox)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }
    }
}
