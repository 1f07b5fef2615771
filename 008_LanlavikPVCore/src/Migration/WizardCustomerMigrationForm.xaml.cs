using System;
using Lanlavik.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// Interaction logic for WizardCustomerMigrationForm.xaml
    /// </summary>
    public partial class WizardCustomerMigrationForm : Progiciel.Windows.UIForm
    {
        #region Public properties
        /// <summary>
        /// The cast assumes InternalModule was set to a WizardCustomerMigrationModule; any other
        /// module makes the getter throw.
        /// </summary>
        public WizardCustomerMigrationModule Module
        {
            get
            {
                return (WizardCustomerMigrationModule)InternalModule;
            }
            set
            {
                InternalModule = value;
            }
        }
        #endregion

        #region Constructor(s)
        public WizardCustomerMigrationForm()
        {
            // Both handlers detach themselves after their first call, so they run at most once per
            // form.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(WizardCustomerMigrationForm_PrepareParamChanged);
            Loaded += new RoutedEventHandler(WizardCustomerMigrationForm_Loaded);
        }
        #endregion

        #region Events Management

        /// <summary>
        /// Prepares the param changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.ParamChangeEventArgs" /> instance containing the event data.</param>
        private void WizardCustomerMigrationForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is CustomerMigrationFormParameters)
            {
                var param = (CustomerMigrationFormParameters)e.Param;
                // The module must exist before Loaded fires, because the Loaded handler calls
                // Module.NextStep.
                Module = new WizardCustomerMigrationModule(param.IEVisualCommunication, param.CustomerMigrationVisualCommunication);
                // InitializeComponent runs here rather than in the constructor, so xWizard is only
                // available after suitable parameters arrive.
                InitializeComponent();
                Module.NeedWizardStart += new EventHandler<EventArgs>(Module_NeedWizardStart);
                xWizard.Finished += new EventHandler<WizardFinishedRoutedEventArgs>(Wizard_Finished);
                Module.ReportClosed += new EventHandler<EventArgs>(Module_ReportClosed);

            }            
            // Detaches even when the parameter type did not match, so later parameters are never
            // handled and the module stays unset.
            PrepareParamChanged -= new EventHandler<ParamChangeEventArgs>(WizardCustomerMigrationForm_PrepareParamChanged);
        }

        private void WizardCustomerMigrationForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the wizard's first step once the form is loaded.
            Module.NextStep();
            Loaded -= new RoutedEventHandler(WizardCustomerMigrationForm_Loaded);
        }

        private void Module_ReportClosed(object sender, EventArgs e)
        {
            // Focus is delayed so it is returned to this form only after the closed report has
            // released it.
            FocusHelper.DelayedFocus(this);
        }

        /// <summary>
        /// Handles the Finished event of the Wizard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs" /> instance containing the event data.</param>
        private void Wizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
        {
            Close();
            xWizard.Finished -= new EventHandler<WizardFinishedRoutedEventArgs>(Wizard_Finished);
        }

        /// <summary>
        /// Modules the need wizard start.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Module_NeedWizardStart(object sender, EventArgs e)
        {
            // ShowDialog blocks until the form closes, so this handler detaches only after the
            // dialog ends.
            this.ShowDialog();
            Module.NeedWizardStart -= new EventHandler<EventArgs>(Module_NeedWizardStart);
        }        
        #endregion
    }
}
