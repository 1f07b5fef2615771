/*
 * Keeps every row of the action summary grid selected each time the user moves to another previous
 * plot.
 */
using Lanlavik.PV.Core.Fertilizing.Action;
using Lanlavik.Windows;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Interaction logic for RetakePreviousIntakeControl.xaml
    /// </summary>
    public partial class RetakePreviousIntakeControl : UIControl
    {
        public RetakePreviousIntakeControl()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates the named list; every change of
            // current plot reselects all summary rows.
            this.xPreviousFertiPlotList.Items.CurrentChanged += new EventHandler(this.Items_CurrentChanged);
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            this.xFertiActionTabContent.xSummaryDataGrid.SelectAll();
        }
    }
}
