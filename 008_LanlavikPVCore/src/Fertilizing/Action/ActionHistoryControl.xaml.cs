using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing.Action
{
    /// <summary>
    /// The list of the fertilizing actions of a plot's history (<see cref="ActionHistoryModule"/>), whose dose column is headed
    /// with the dose and its unit.
    /// </summary>
    public partial class ActionHistoryControl : UIControl
    {
        public ActionHistoryControl(string doseWithUnitHeader)
        {
            InitializeComponent();
            xDoseColumn.Header = doseWithUnitHeader;
        }
    }
}
