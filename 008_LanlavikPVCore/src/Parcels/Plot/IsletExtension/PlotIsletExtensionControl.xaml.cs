/*
 * Code-behind for a XAML-defined control deriving from UIControl, adding no behaviour beyond
 * loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
    /// <summary>
    /// Represente le Controle PlotIsletExtensionControl
    /// </summary>
    public partial class PlotIsletExtensionControl :Lanlavik.Windows.UIControl  
    {
        public PlotIsletExtensionControl()
        {
            // Loads this control's XAML markup; without it none of the declared content is built.
            InitializeComponent();
        }
    }
}
