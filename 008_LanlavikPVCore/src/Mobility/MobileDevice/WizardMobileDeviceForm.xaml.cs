using System;
using Lanlavik.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Core.Mobility.MobileDevice.WizardMobileDevice;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Mobility.MobileDevice
{
    /// <summary>
    /// Logique d'interaction pour WizardMobileDeviceForm.xaml
    /// </summary>
    public partial class WizardMobileDeviceForm : UIForm
    {
        public WizardMobileDeviceModule Module
        {
            get
            {
                // Throws InvalidCastException if InternalModule was set to anything other than a
                // WizardMobileDeviceModule.
                return (WizardMobileDeviceModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }

        public WizardMobileDeviceForm()
        {
            // The module must be assigned before line 50, which reads it back through the getter
            // to subscribe to ReportClosed.
            Module = new WizardMobileDeviceModule();
            InitializeComponent();
            // The wizard control only exists once InitializeComponent has run, so this
            // subscription must follow it.
            xMobileDeviceWizard.Finished += MobileDeviceWizard_Finished;
            Module.ReportClosed += Module_ReportClosed;
        }

        /// <summary>
        /// Appeler la méthode <c>Close</c> du <see cref="Form"/> au <see cref="WizardControl.Finished"/> de l'asssistant
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MobileDeviceWizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
        {
            // Unsubscribe before closing so that a second Finished event cannot call Close again
            // on a closing form.
            xMobileDeviceWizard.Finished -= MobileDeviceWizard_Finished;
            Close();
        }

        /// <summary>
        /// Positionner de focus sur la fiche quand on ferme la visionneuse de rapport
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Module_ReportClosed(object sender, EventArgs e)
        {
            FocusHelper.DelayedFocus(this);
        }
    }
}
