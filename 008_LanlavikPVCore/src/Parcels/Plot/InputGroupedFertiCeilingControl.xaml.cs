/*
 * Code-behind for a UIControl whose constructor only loads the paired XAML markup, where its
 * content is declared.
 */
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Logique d'interaction pour InputGroupedFertiCeilingControl.xaml
    /// </summary>
    public partial class InputGroupedFertiCeilingControl : UIControl
    {
        public InputGroupedFertiCeilingControl()
        {
            // This method is generated at build time from the XAML file.
            InitializeComponent();
        }
    }
}
