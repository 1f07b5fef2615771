/*
 * When the control's DataContext becomes a WizardExportModule, the handler links the wizard to the
 * module of the embedded xSelectedEquipmentForm. It then seeds that form from the wizard's
 * selection: the chosen ids, and the harvest year and farm groups from the default filter. It also
 * sets a width of 525 and the export flag, and then unsubscribes, so this wiring runs once per
 * control.
 */
namespace Lanlavik.PV.Core.Export.Control
{
    using System.Windows;
    /// <summary>
    /// Logique d'interaction pour SelectedEquipmentControl.xaml
    /// </summary>
    public partial class SelectedEquipmentControl : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public SelectedEquipmentControl()
        {
            InitializeComponent();
            this.DataContextChanged += SelectedEquipmentControl_DataContextChanged;
        }

        private void SelectedEquipmentControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        //Traitement du dataContextChanged du controle
        {
            WizardExportModule module;
            module = e.NewValue as WizardExportModule;
            if (module != null)
            {
                module.SelectionModule = this.xSelectedEquipmentForm.Module;
                this.xSelectedEquipmentForm.Module.SelectedIds = module.SelectionParameter.SelectedIds;
                this.xSelectedEquipmentForm.Module.HarvestYearId = module.SelectionParameter.Filter.DefaultFilterSettings.HarvestYearId;
                this.xSelectedEquipmentForm.Module.FarmGroupIds = module.SelectionParameter.Filter.DefaultFilterSettings.FarmGroupIds;
                this.xSelectedEquipmentForm.Module.ControlWidth = 525;
                this.xSelectedEquipmentForm.Module.IsExport = true;
                // Removed only after a successful wiring; a DataContext that is not a
                // WizardExportModule leaves the handler attached for the next change.
                this.DataContextChanged -= SelectedEquipmentControl_DataContextChanged;
            }
        }
    }
}
