/*
 * XAML-defined control whose code adds nothing beyond building the markup's elements.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Interaction logic for FertiPlotAdditionalBusinessFilter.xaml
    /// </summary>
    public partial class FertiPlotAdditionalBusinessFilter : UIControl
    {
        public FertiPlotAdditionalBusinessFilter()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
