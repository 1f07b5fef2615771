using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Partial definitions for the input
    /// Fertilizers catalog :<br/>
    /// <see cref="InputFertilizerForm"/>
    /// </summary>
    public partial class InputFertilizerForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Initializes the core module
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputFertilizerModule();
        }

        /// <summary>
        /// Gets or sets the core module
        /// </summary>
        public new InputFertilizerModule Module
        {
            // Module is stored in both base slots by the setter, so the cast holds for any value
            // set through this property.
            get => (InputFertilizerModule)InternalModule;

            set
            {
                // Both base references must point at the same module; setting only one would leave
                // the other base logic on a stale module.
                InternalPVModule = value;
                InternalModule = value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InputFertilizerForm"/> class.
        /// </summary>
        public InputFertilizerForm()
        {
            // The module is created after the XAML is built and before the search setup, which
            // needs it in place.
            InitializeComponent();
            InitializeModule();
            Closing += InputFertilizerForm_Closing;
            InitializeSearchControl();
            Loaded += InputFertilizerForm_Loaded;
            xImportWizardFertilizer.CommandTarget = this;
        }

        private void InputFertilizerForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once; later reloads must not redo the rights check.
            Loaded -= InputFertilizerForm_Loaded;
            // Delete stays on the navigator only when right "13" has type none for this user;
            // otherwise the Delete button is removed.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "13"))
            {
                Navigator.Buttons &= ~NavigatorButtons.Delete;
            }
        }


        /// <summary>
        /// Initialize the search control
        /// </summary>
        private void InitializeSearchControl()
        {
            IsSearchControlEnabled = true;
            SearchColumnNames = new List<string> { nameof(xFertilizerName) };
        }

        /// <summary>
        /// Get Business Filter Form. 
        /// </summary>
        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new FertilizerBusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Loads the fertilizers with their calibration information
        /// </summary>
        protected override bool LoadData()
        {
            return Module.LoadData(FertilizerInfoLevels.BaseCalibrationInformationLevel);
        }

        /// <summary>
        /// Form closing event handler
        /// </summary>
        /// <param name="sender">Initiator</param>
        /// <param name="e">Event arg</param>
        private void InputFertilizerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close already cancelled elsewhere must not save or refresh.
            if (e.Cancel)
            {
                return;
            }

            // Fertilisation data is refreshed only when the save on closing reports success.
            if (Module.Manager.SaveExecutedDefault(sender))
            {
                Module.UpdateFertiData();
            }
        }
    }
}
