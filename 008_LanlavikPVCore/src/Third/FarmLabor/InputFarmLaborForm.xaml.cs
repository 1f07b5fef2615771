/*
 * Code-behind for a farm labor list form: it builds the UI, creates a module shared with the
 * embedded detail control, and loads records through that module using the current filter.
 */
using System.Windows;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    public partial class InputFarmLaborForm : UIEntityForm.UIEntityForm
    {
        #region Constructeurs

        public InputFarmLaborForm()
        {
            InitializeComponent();
            // Must run before the detail control is wired below, which reads Module.
            InitializeModule();

            xImportWizardFarmLaborAction.CommandTarget = this;
            xFarmLaborDetail.Module = Module;
        }

        #endregion Constructeurs

        #region Méthodes

        protected override FrameworkElement GetDetailImageModale()
        {
            return new InputFarmLaborDetailControl { Module = Module };
        }

        protected override bool LoadData()
        {
            // The filter is set first so the load call uses it.
            Module.Filter = GetCurrentFilter();
            return Module.LoadDataExecutedDefault( FarmLaborInfoLevels.ExecutionTaskMaster );
        }

        #endregion Méthodes
    }
}
