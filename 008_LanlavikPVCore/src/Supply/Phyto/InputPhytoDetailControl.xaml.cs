/*
 * Lazily fills the synthesis tab of the detail tab control. The constructor attaches the selection
 * handler after InitializeComponent has created the tab control, and the handler places a new
 * SynthesisControl in that tab when it is selected.
 */
using System.Windows.Controls;

using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public partial class InputPhytoDetailControl : UIControl
    {
        public InputPhytoDetailControl()
        {
            InitializeComponent();

            x_iExtendedTabControl_1.SelectionChanged += X_iExtendedTabControl_1_SelectionChanged;
        }

        private void X_iExtendedTabControl_1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Only use the first selected item
            if(e.AddedItems.Count == 0)
            {
                return;
            }

            var item = e.AddedItems[0] as ExtendedTabItem;

            // The null Content check makes the control get built only on the first selection of
            // the tab; later selections keep the existing one.
            if(item != null && item.Content == null && item.Name == "xSynthesisTabItem")
            {
                var control = new SynthesisControl.SynthesisControl();
                item.Content = control;
            }
        }
    }
}
