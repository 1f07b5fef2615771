using System.Windows;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;

using Lanlavik.PV.Core.Analysis;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    /// <summary>
    /// Control de saisie d'une analyse foliaire complète (avec ses quantités)
    /// </summary>
    public partial class InputLeafAnalysisDetailControl : UIControl
    {

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputLeafAnalysisDetailControl()
        {
            // Loads the XAML tree; the named unit lookups and tab panels are null until this call
            // returns.
            InitializeComponent();
        }

    }
}
