/*
 * Code-behind for a WPF UIControl whose constructor loads the layout declared in its XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Rules;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Interaction logic for InputCompanyDetailControl.xaml
    /// </summary>
    public partial class InputCompanyDetailControl : UIControl
    {
        public InputCompanyDetailControl()
        {
            // Builds the element tree from the markup; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
