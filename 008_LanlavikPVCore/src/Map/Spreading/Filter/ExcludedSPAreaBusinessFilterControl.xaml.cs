using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// The additional filter of the excluded spreading areas, in their business filter form and in the map's filter tab.
    /// </summary>
    public partial class ExcludedSPAreaBusinessFilterControl : UIControl
    {
        public ExcludedSPAreaBusinessFilterControl()
        {
            InitializeComponent();
        }
    }
}
