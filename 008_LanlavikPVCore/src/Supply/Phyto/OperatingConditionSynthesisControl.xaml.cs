/*
 * Code-behind for a WPF control built on UIControl; the constructor just loads the layout declared
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Logique d'interaction pour OperatingConditionSynthesisControl.xaml
    /// </summary>
    public partial class OperatingConditionSynthesisControl : Lanlavik.Windows.UIControl
    {
        public OperatingConditionSynthesisControl()
        {
            // Elements named in the XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
