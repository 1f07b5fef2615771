/*
 * Lets the user change the width of the current item's aspect line by one, using minus and plus
 * buttons, and reaches that line through the ConfigAspectModule held in DataContext.
 */
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Representation.Line {
    /// <summary>
    /// Interaction logic for AspectLineParameterControl.xaml
    /// </summary>
    public partial class AspectLineParameterControl : UIControl {
        public AspectLineParameterControl() {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is cast directly, so a DataContext of any other type throws here, and a
        /// null one makes both click handlers fail on CurrentItem.
        /// </summary>
        public ConfigAspectModule Module {
            get { return (ConfigAspectModule)this.DataContext; }
        }

        private void MinusButton_Click(object sender, RoutedEventArgs e) {
            // BeginEdit opens an edit on the line before its width changes; the control itself
            // puts no limit on the resulting width.
            Module.CurrentItem.AspectLine.BeginEdit();
            AspectLineView l1 = Module.CurrentItem.AspectLine;

            l1.LineWidth = l1.LineWidth - 1;
        }

        private void PlusButton_Click(object sender, RoutedEventArgs e) {
            Module.CurrentItem.AspectLine.BeginEdit();
            AspectLineView l1 = Module.CurrentItem.AspectLine;

            l1.LineWidth = l1.LineWidth + 1;
        }
    }
}
