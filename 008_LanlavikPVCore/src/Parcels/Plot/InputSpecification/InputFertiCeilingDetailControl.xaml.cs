/*
 * WPF code-behind for a UIControl-derived control that adds no logic beyond building its
 * XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    /// <summary>
    /// Interaction logic for InputFertiCeilingDetailControl.xaml
    /// </summary>
    public partial class InputFertiCeilingDetailControl : Lanlavik.Windows.UIControl
    {
        public InputFertiCeilingDetailControl()
        {
            // Builds the XAML-defined elements, so named child elements stay null until this call
            // has run.
            InitializeComponent();
        }
    }
}
