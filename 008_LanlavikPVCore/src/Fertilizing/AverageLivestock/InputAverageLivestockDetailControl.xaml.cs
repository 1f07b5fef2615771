/*
 * Code-behind for a UIControl whose only behavior is loading its XAML-defined layout when it is
 * constructed.
 */
using Lanlavik.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Logique d'interaction pour InputAverageLivestockDetailControl.xaml
    /// </summary>
    public partial class InputAverageLivestockDetailControl : UIControl
    {
        /// <summary>
        /// ctor
        /// </summary>
        public InputAverageLivestockDetailControl()
        {
            // Builds the elements declared in the matching XAML, so named elements stay null until
            // this call has run.
            InitializeComponent();
        }
    }
}
