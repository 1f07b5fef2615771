/*
 * Code-behind of the environment tab that takes over the grid's copy of a previous row value when
 * focus leaves the specification lookup column. For that column it marks the event handled, runs a
 * business warning check on SpecificationId and puts the row back into edit mode.
 */
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// UIControl EnvironmentTabContent.xaml 的交互逻辑。
    /// </summary>
    public partial class EnvironmentTabContent : Lanlavik.Windows.UIControl
    {
        #region Constructeur

        public EnvironmentTabContent()
        {
            InitializeComponent();

            // The handler is attached after InitializeComponent, because xSpecifDataGrid exists
            // only once the XAML is loaded.
            xSpecifDataGrid.PreviousDataValueCopying += this.PreviousDataValueCopying;
        }

        private void PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // For any other column, Handled stays false, so the grid's own copy goes ahead.
            if (e.LostFocusColumn == this.xSpecificationLookup)
            {
                InputSpecification.PlotSpecificationView currentView =
                    (InputSpecification.PlotSpecificationView)e.CurrentItem;
                e.Handled = true;

                currentView.CheckBusinessWarning(() => currentView.SpecificationId, 0, "Message.CopyErrorMessage");
                // BeginEdit after the check leaves the row in edit mode.
                currentView.BeginEdit();
            }
        }

        #endregion Constructeur
    }
}
