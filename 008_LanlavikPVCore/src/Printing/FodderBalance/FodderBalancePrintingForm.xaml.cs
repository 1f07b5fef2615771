/*
 * Builds the dialog that prints a fodder balance. The constructor shows a farm-selection subform
 * in a content presenter and wraps that subform's module in a FodderBalancePrintingModule, which
 * becomes the form's module. It then attaches a default filter module and binds the
 * printing-choice and filter controls. Form parameter changes go to the module's farm-selection
 * handler, and proposed filter values go to DefaultFilterChanging. Closing is cancelled when the
 * presenter cannot close its content.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using System.ComponentModel;

namespace Lanlavik.PV.Core.Printing.FodderBalance
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents the fodder balance printing form
    /// </summary>
    public partial class FodderBalancePrintingForm
        : UIForm
    {
        #region Properties And fields
        /// <summary>
        /// Get the module
        /// </summary>
        public FodderBalancePrintingModule Module
        {
            get
            {
                // This cast is null until InitializeModule assigns InternalModule, so the
                // constructor steps that use Module must follow that call.
                return (FodderBalancePrintingModule)InternalModule;
            }
        }

        /// <summary>
        /// The content presenter
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public FodderBalancePrintingForm()
            : this(null)
        {

        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="defaultFilterSettings">The default filter settings (can be null)</param>
        public FodderBalancePrintingForm(DefaultFilterSettings defaultFilterSettings)
            : base()
        {
            InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();

            // This must precede InitializeModule, which needs the farm subform's Module; it also
            // sets _selectionPresenter, which the Closing handler uses.
            SelectedFarmForm selectedFarmForm = this.InitializeSelectedFarmForm();
            this.InitializeModule(selectedFarmForm);

            this.DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.OkButton;

            // Null settings give a module created with no arguments. Non-null settings give a
            // Farm-level module, and no ReadOnly option is passed.
            if (defaultFilterSettings == null)
            {
                this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }
            else
            {
                this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Farm, defaultFilterSettings);
            }

            this.xPrintingChoiceControl.DataContext = this.Module;

            // The handler comes from Module, so it can only be attached after InitializeModule.
            this.PrepareParamChanged += new EventHandler<Lanlavik.Windows.ParamChangeEventArgs>(this.Module.FarmSelectionPrintingForm_PrepareParamChanged);
            this.Closing += new CancelEventHandler(FodderBalancePrintingForm_Closing);
            // This depends on DefaultFilterModule having been assigned above, because it binds the
            // control to it and subscribes to its FilterChanging event.
            this.InitializeDefaultFilterModule();
        }
        #endregion

        #region Privates Methods
        /// <summary>
        /// Initialize the Special printing form
        /// </summary>
        /// <returns>The special printing form created</returns>
        private SelectedFarmForm InitializeSelectedFarmForm()
        {
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedFarmForm selectedFarmForm = null;
            SelectedFarmForm result = null;
            // Clearing the local after Show hands the form over to the presenter, so the finally
            // block disposes it only when construction succeeded but Show threw.
            try
            {
                selectedFarmForm = new SelectedFarmForm();
                _selectionPresenter.Show(selectedFarmForm);
                result = selectedFarmForm;
                selectedFarmForm = null;
            }
            finally
            {
                if (null != selectedFarmForm)
                {
                    selectedFarmForm.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Initialize the module
        /// </summary>
        /// <param name="selectedFarmForm">The selected farm form</param>
		private void InitializeModule(SelectedFarmForm selectedFarmForm)
        {
            // The new printing module copies its DocumentKind into the farm subform's module
            // before keeping a reference to it.
            this.InternalModule = new FodderBalancePrintingModule(selectedFarmForm.Module);
        }
        /// <summary>
        /// Forbid closing
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void FodderBalancePrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //on force la fermeture des présenters
            e.Cancel = !_selectionPresenter.CloseAll();
        }
        #region DefaultFilter

        /// <summary>
        /// Initialize the default filter module
        /// </summary>
        private void InitializeDefaultFilterModule()
        {
            this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;
            this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Rights.RightType.ReadOnly;
            // Company and farm-group overrides are read-only in the control, independent of the
            // filter module's own options.
            this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Rights.RightType.ReadOnly;
            this.Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(this.DefaultFilterModule_FilterChanging);
        }

        /// <summary>
        /// Detect change in default filter
        /// </summary>
        /// <param name="sender">Who sent</param>
        /// <param name="e">Data</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // The proposed filter value is forwarded unchanged, and the event args are left as
            // they are.
            this.Module.DefaultFilterChanging(e.ProposedValue);
        }
        #endregion
        #endregion
    }
}
