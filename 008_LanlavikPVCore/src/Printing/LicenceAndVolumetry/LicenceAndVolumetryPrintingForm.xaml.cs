/*
 * Builds a printing dialog that hosts a harvest-year selection form inside a content presenter and
 * attaches a LicenceAndVolumetryPrintingModule wrapped around that form's module. The
 * constructor's order matters: the selection form must exist before the module is built, because
 * the module takes the selection form's module. Only after that can the printing choice control
 * bind to Module and the parameter-change event be wired to it. Closing the dialog is cancelled
 * whenever the presenter cannot close its hosted content.
 */
#region Using
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing.HarvestYearSelection;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Progiciel.Windows;
#endregion

namespace Lanlavik.PV.Core.Printing.LicenceAndVolumetry
{
    /// <summary>
    /// Logique d'interaction pour LicenceAndVolumetryPrintingForm.xaml
    /// </summary>
    public partial class LicenceAndVolumetryPrintingForm : UIForm
    {

        /// <summary>
        /// Holds the hosted selection form. It is set in InitializeSelectedHarvestYearPrintingForm
        /// and asked to close that content when the dialog closes.
        /// </summary>
        UIContentPresenter _selectionPresenter;

        public LicenceAndVolumetryPrintingModule Module
        {
            get
            {
                // This is a plain cast, so it returns null until InitializeModule has assigned
                // InternalModule.
                return (LicenceAndVolumetryPrintingModule)(this.InternalModule);
            }
        }
        public LicenceAndVolumetryPrintingForm()
        {
            this.InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();
            var harvestYearSelectionPrintingForm = InitializeSelectedHarvestYearPrintingForm();
            // Must follow the selection form's creation, since the module is built from that
            // form's module.
            InitializeModule(harvestYearSelectionPrintingForm);
            this.DefaultDialogHostButton = DialogHostButton.None;
            // Binds to Module, so this has to run after InitializeModule, or the binding gets
            // null.
            xPrintingChoiceControl.DataContext = this.Module;
            this.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.HarvestYearSelectionPrintingForm_PrepareParamChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(LicenceAndVolumetryPrintingForm_Closing);
            
        }


        #region Event
        private void LicenceAndVolumetryPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When CloseAll returns false, the dialog stays open.
            e.Cancel = !_selectionPresenter.CloseAll();
        }
        #endregion

        private SelectedHarvestYearPrintingForm InitializeSelectedHarvestYearPrintingForm()
        {
            _selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);
            SelectedHarvestYearPrintingForm harvestYearSelectionPrintingForm = new SelectedHarvestYearPrintingForm();
            _selectionPresenter.Show(harvestYearSelectionPrintingForm);
            return harvestYearSelectionPrintingForm;
        }

        void InitializeModule(SelectedHarvestYearPrintingForm selectedHarvestYearPrintingForm)
        {
            // Passes the selection form's module in, so both share one selection state.
            this.InternalModule = new LicenceAndVolumetryPrintingModule(selectedHarvestYearPrintingForm.Module);
        }
    }
}
