using System.Windows;
using System.Windows.Controls;

using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Contrôle UI affichant des caractéristiques
    /// Permet de saisir des valeurs pour ces caractéristiques
    /// </summary>
    public partial class InputCharacteristicControl : UIControl
    {
        #region Constructeurs

        /// <summary>
        /// Contrôle UI affichant des caractéristiques
        /// </summary>
        public InputCharacteristicControl()
            : base()
        {
            // Loads the grid and its name and value columns declared in the XAML; the named fields
            // such as xInputCharacteristic stay null until this call runs.
            InitializeComponent();
        }

        #endregion
    }
}
