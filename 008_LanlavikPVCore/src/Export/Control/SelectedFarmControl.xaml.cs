/*
 * Hosts the farm selection form inside the export wizard. Once its data context becomes a
 * WizardExportModule, it hands the inner form's module to the wizard as its selection module and
 * seeds it with the wizard's selected ids.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Printing;
using Lanlavik.Windows;
using System.Windows;

namespace Lanlavik.PV.Core.Export.Control
{
    /// <summary>
    /// Logique d'interaction pour SelectedFarmControl.xaml
    /// </summary>
    public partial class SelectedFarmControl : UIControl
    {
        public SelectedFarmControl()
        {
            InitializeComponent();
            DataContextChanged += SelectedFarmControl_DataContextChanged;
        }

        private void SelectedFarmControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WizardExportModule wizardExportModule = e.NewValue as WizardExportModule;
            if (wizardExportModule is not null)
            {
                wizardExportModule.SelectionModule = xSelectedFarmForm.Module;
                xSelectedFarmForm.Module.SelectedIds = wizardExportModule.SelectionParameter.SelectedIds;

                // Detaches after the first wizard module, so later data-context changes do not
                // rewire the selection.
                DataContextChanged -= SelectedFarmControl_DataContextChanged;
            }           
        }
    }
}
