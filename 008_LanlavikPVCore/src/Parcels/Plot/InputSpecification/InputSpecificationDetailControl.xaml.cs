using System.Windows;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    /// <summary>
    ///     Contrôle de détail d'une spécification.
    /// </summary>
    public partial class InputSpecificationDetailControl
    {
        /// <summary>
        ///     Constructeur
        /// </summary>
        public InputSpecificationDetailControl()
        {
            InitializeComponent();
            PreviewKeyDown += InputSpecificationDetailControl_PreviewKeyDown;
        }

        /// <summary>
        /// Gestion du F7
        /// </summary>
        private void InputSpecificationDetailControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F7 is caught in the preview phase so no child control acts on it; marking it handled
            // stops it going further, and manipulation is turned off on the control.
            if (e.Key == Key.F7)
            {
                e.Handled = true;
                IsManipulationEnabled = false;
            }
        }
    }
}
