/*
 * Hosts the plot selection form inside the export wizard. When its data context becomes a
 * WizardExportModule, it registers the inner form's module as the wizard's selection module and
 * passes on the launch mode. It also seeds the module with the wizard's selected ids and with the
 * harvest year and farm ids of the wizard's default filter settings.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Printing;
using Lanlavik.Windows;
using System.Windows;

namespace Lanlavik.PV.Core.Export.Control
{
    /// <summary>
    /// Logique d'interaction pour SelectedPlotControl.xaml
    /// </summary>
    public partial class SelectedPlotControl : UIControl
    {
        public SelectedPlotControl()
        {
            InitializeComponent();
            DataContextChanged +=SelectedPlotControl_DataContextChanged;
        }
        private void SelectedPlotControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WizardExportModule wizardExportModule = e.NewValue as WizardExportModule;
            if (wizardExportModule is not null)
            {
                wizardExportModule.SelectionModule = xSelectedPlotForm.Module;
                xSelectedPlotForm.LaunchMode= wizardExportModule.LaunchMode;
                xSelectedPlotForm.Module.SelectedIds = wizardExportModule.SelectionParameter.SelectedIds;
                xSelectedPlotForm.Module.HarvestYearId = wizardExportModule.SelectionParameter.Filter.DefaultFilterSettings.HarvestYearId;
                xSelectedPlotForm.Module.FarmIds = wizardExportModule.SelectionParameter.Filter.DefaultFilterSettings.FarmIds;

                // Detaches after the first wizard module, so the seeding runs only once.
                DataContextChanged -= SelectedPlotControl_DataContextChanged;
            }
        }
    }
}
