/*
 * Window that hosts the Farmtrack import wizard. The module and the XAML content are built only
 * when a FarmtrackImportVisualCommunication parameter arrives through PrepareParamChanged. From
 * then on, the module's NeedWizardStart shows the window as a dialog, Loaded moves into the first
 * step, and the wizard's Finished closes the window. Each handler unsubscribes itself, so it runs
 * once.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Host;
using Lanlavik.Progiciel.Windows;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Farmtrack
{
    /// <summary>
    /// Logique d'interaction pour WizardFarmtrackImportForm.xaml
    /// </summary>
	public partial class WizardFarmtrackImportForm : UIForm
    {
		public WizardFarmtrackImportModule Module
		{
			get { return (WizardFarmtrackImportModule)InternalModule; }
			set
			{
				InternalModule = value;
			}
		}

		public WizardFarmtrackImportForm()
		{
			PrepareParamChanged += WizardFarmtrackImportForm_PrepareParamChanged;

            Loaded += WizardFarmtrackImportForm_Loaded;
		}

        private void WizardFarmtrackImportForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is FarmtrackImportVisualCommunication)
            {
                var farmtrackImportVisualCommunication = (FarmtrackImportVisualCommunication)e.Param;
                Module = new WizardFarmtrackImportModule(farmtrackImportVisualCommunication);
                // InitializeComponent runs only here, after Module is set, so xWizard exists only
                // from this point on. The Finished handler below can therefore attach only after
                // this call.
                InitializeComponent();
                Module.NeedWizardStart += Module_NeedWizardStart;
                xWizard.Finished += XWizard_Finished;
            }

            // Unsubscribed even when the parameter is of another type, so only the first parameter
            // change is ever handled.
            PrepareParamChanged -= WizardFarmtrackImportForm_PrepareParamChanged;
        }

		/// <summary>
		/// event d'indication de démarrage du wizard
		/// </summary>
		private void Module_NeedWizardStart(object sender, EventArgs e)
		{
			ShowDialog(DialogHostButton.Empty);
			Module.NeedWizardStart -= Module_NeedWizardStart;
		}
		
		/// <summary>
		/// event de fin du wizard, quitte la window et son document
		/// </summary>
		private void XWizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
		{
			Close();
			xWizard.Finished -= XWizard_Finished;
		}

        /// <summary>
        /// Relies on Module having been set from a FarmtrackImportVisualCommunication parameter
        /// before the window loads.
        /// </summary>
        private void WizardFarmtrackImportForm_Loaded(object sender, RoutedEventArgs e)
        {
            //Pour rentrer direcetment dans le step 1
            Module.NextStep();
            Loaded -= WizardFarmtrackImportForm_Loaded;
        }
    }
}
