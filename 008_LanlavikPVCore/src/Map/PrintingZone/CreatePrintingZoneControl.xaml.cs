using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Create printing zone screen contol implementation.
    /// </summary>
    public partial class CreatePrintingZoneControl
    {
        /// <summary>
        /// Builds the visual tree from the XAML, which declares two sidebar headings, H3 before H2.
        /// </summary>
        public CreatePrintingZoneControl()
        {
            // Must run first; the fields H3 and H2 stay null until this call returns.
            InitializeComponent();
        }
    }
}
