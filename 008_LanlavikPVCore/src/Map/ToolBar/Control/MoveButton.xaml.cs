/*
 * Enables the combined move button when it is loaded, if its data context is a map module whose
 * current module can run at least one of the two move tools, label moving or geometry moving.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// Interaction logic for MoveButton.xaml
    /// </summary>
    public partial class MoveButton : UIControl
    {
        public MoveButton()
        {
            InitializeComponent();
            Loaded += MoveButton_Loaded;
        }

        private void MoveButton_Loaded(object sender, RoutedEventArgs e)
        {
            IsEnabled = ComputeIsEnabled();
        }

        private bool ComputeIsEnabled()
        {
            // A data context that is missing or is not an IMapModule, or a null current module,
            // leaves the button disabled instead of throwing.
            var map = DataContext as IMapModule;
            if (map == null)
                return false;
            var module = map.CurrentModule;
            if (module == null)
                return false;
            return module.CanExecuteTool(MapToolKind.MoveLabel) || module.CanExecuteTool(MapToolKind.MoveGeometry);
        }
    }
}
