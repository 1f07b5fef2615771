using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// The tool tip of the map over an object: the diagnosis of the object's view it is given as data context.
    /// </summary>
    public partial class DiagnosisToolTipControl : UIControl
    {
        public DiagnosisToolTipControl()
        {
            InitializeComponent();
        }
    }
}
