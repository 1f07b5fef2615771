/*
 * Code-behind for the farm-labor team composition grid. It intercepts the grid's copying of the
 * previous row's value so that the copy is refused on one column.
 */
using System.Windows.Controls;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    /// <summary>
    /// Logique d'interaction pour FarmLaborTeamCompositionControl.xaml
    /// </summary>
    public partial class FarmLaborTeamCompositionControl : UIControl
    {
        public FarmLaborTeamCompositionControl()
        {
            InitializeComponent();
            xFarmLaborsDataGrid.PreviousDataValueCopying += XFarmLaborsDataGrid_PreviousDataValueCopying;
        }

        private void XFarmLaborsDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // Only a copy that happens on leaving xThirdColumn is intercepted. The event is marked
            // handled, and a retry-kind business warning keyed "Message.CopyErrorMessage" is
            // attached to the row's Id. BeginEdit then puts the row back into edit mode.
            if ((e.LostFocusColumn == xThirdColumn))
            {
                var currentView = (FarmLaborTeamFarmLaborView)e.CurrentItem;
                e.Handled = true;
                currentView.CheckBusinessWarning(() => currentView.Id, BusinessWarningResult.Retry, "Message.CopyErrorMessage");
                currentView.BeginEdit();
            }
        }
    }
}
