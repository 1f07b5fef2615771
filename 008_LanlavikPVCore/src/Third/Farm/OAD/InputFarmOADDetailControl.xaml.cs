/*
 * Hosts the XAML-defined detail UI and marks every PreviousDataValueCopying event raised by xOADs
 * as handled.
 */
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Third.Farm.OAD
{
    /// <summary>
    /// Interaction logic for InputFarmOADDetailControl.xaml
    /// </summary>
    public partial class InputFarmOADDetailControl : UIControl
    {
        public InputFarmOADDetailControl()
        {
            InitializeComponent();
            
            // Subscribed after InitializeComponent, because xOADs is created by that call and
            // would still be null before it.
            xOADs.PreviousDataValueCopying += XOADs_PreviousDataValueCopying;
        }

        private void XOADs_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            e.Handled = true;
        }
    }
}
