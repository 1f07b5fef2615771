/*
 * Code-behind of the mobility wizard window, which forwards user actions to a
 * WizardOrganismMobilityModule built on a shared visual communication object. The window shows
 * itself only when the module raises NeedWizardStart, and on first load it advances the module to
 * its first step. Filtering text and double-clicks in the two farm-group grids move groups into or
 * out of the sync basket. When the wizard finishes, the window closes, runs the caller's
 * FinishAction and clears the cached farm lookup data.
 */
using System;
using Lanlavik.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Host;
using Microsoft.Windows.Controls;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Interaction logic for WizardOrganismMobilityForm.xaml
    /// </summary>
    public partial class WizardOrganismMobilityForm
    {
        public WizardOrganismMobilityModule Module
        {
            get { return (WizardOrganismMobilityModule)this.InternalModule; }
            set { this.InternalModule = value; }
        }

        public System.Action FinishAction { get; set; }
        

        public WizardOrganismMobilityForm(OrganismMobilityVisualCommunication visualCommunication)
        {
            // The module is assigned before InitializeComponent, so it is already set when any
            // XAML-triggered handler runs.
            Module = new WizardOrganismMobilityModule(visualCommunication);

            InitializeComponent();

            xWizard.Finished += Wizard_Finished;
            this.Loaded += WizardOrganismMobilityForm_Loaded;
            Module.NeedWizardStart += Module_NeedWizardStart;
            Module.ReportClosed += Module_ReportClosed;
        }

        void Wizard_Finished(object sender, Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs e)
        {
            // The window closes before FinishAction runs, so any warning the callback shows
            // appears after the wizard is gone.
            this.Close();

            if (FinishAction != null)
                FinishAction();

            // Clears the farm lookup instance held by the module so stale farm data does not
            // remain after the wizard.
            Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).Clear();

            xWizard.Finished -= Wizard_Finished;
        }

        void Module_NeedWizardStart(object sender, EventArgs e)
        {
            this.ShowDialog(DialogHostButton.None);

            // Detached once the dialog call returns, so a later NeedWizardStart does not show this
            // form again.
            Module.NeedWizardStart -= Module_NeedWizardStart;
        }

        void Module_ReportClosed(object sender, EventArgs e)
        {
            FocusHelper.DelayedFocus(this);
        }

        void WizardOrganismMobilityForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Advances to the first step only once; detaching stops a later Loaded event from
            // skipping a step.
            Module.NextStep();
            this.Loaded -= WizardOrganismMobilityForm_Loaded;
        }

        private void XFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            Lanlavik.Windows.Controls.ExtendedTextBox textbox = sender as Lanlavik.Windows.Controls.ExtendedTextBox;
            // Each text change re-filters using the full current text, not just the change.
            Module.ApplyFilter(textbox.Text);
        }

        private void XFilteredFarmGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its row; clicks outside a row or on other item
            // types do nothing.
            DataGridRow dataGridRow = Lanlavik.PV.Core.VisualHelper.SearchInVisualTree<DataGridRow>(e.OriginalSource);

            if (dataGridRow != null && dataGridRow.Item is WizardOrganismMobility.FarmGroupBasketView)
            {
                Module.SwapFarmGroupBasket(BasketAction.MoveToBasket, (WizardOrganismMobility.FarmGroupBasketView)dataGridRow.Item);
            }
        }

        private void XSyncBasketFarmGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same row lookup as the farm-group grid, but a double-click here takes the group back
            // out of the basket.
            DataGridRow dataGridRow = Lanlavik.PV.Core.VisualHelper.SearchInVisualTree<DataGridRow>(e.OriginalSource);

            if (dataGridRow != null && dataGridRow.Item is WizardOrganismMobility.FarmGroupBasketView)
            {
                Module.SwapFarmGroupBasket(BasketAction.RemoveFromBasket, (WizardOrganismMobility.FarmGroupBasketView)dataGridRow.Item);
            }
        }
    }
}
