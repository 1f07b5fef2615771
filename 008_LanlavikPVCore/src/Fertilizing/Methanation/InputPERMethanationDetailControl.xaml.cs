/*
 * Code-behind for a XAML-defined control, whose only logic is loading its markup when constructed.
 */
namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>
    /// Logique d'interaction pour InputPERMethanationDetailControl.xaml
    /// </summary>
    public partial class InputPERMethanationDetailControl
    {
        #region Constructors
        public InputPERMethanationDetailControl()
        {
            // Builds the visual tree from the XAML; named elements from the markup stay null until
            // this runs.
            InitializeComponent();
        }
        #endregion
    }
}
