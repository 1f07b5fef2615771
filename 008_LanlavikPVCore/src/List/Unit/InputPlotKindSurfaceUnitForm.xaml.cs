/*
 * Code-behind for a UIForm window whose content and layout come entirely from its XAML markup.
 */
using System.Windows;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Interaction logic for InputPlotKindSurfaceUnitForm.xaml
    /// </summary>
    public partial class InputPlotKindSurfaceUnitForm : Lanlavik.Progiciel.Windows.UIForm
    {
        public InputPlotKindSurfaceUnitForm()
        {
            // Loads the XAML layout; without this call the window shows none of its markup.
            InitializeComponent();
        }
    }
}
