/*
 * Form that hands clearing and saving of its filter to a module that must be an
 * ExcludedSPAreaBusinessFilterModule. The constructor stores that module both as the base's
 * internal UI module and as a typed field.
 */
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Interaction logic for ExcludedSPAreaBusinessFilterForm.xaml
    /// </summary>
    public partial class ExcludedSPAreaBusinessFilterForm : BusinessFilterForm
    {
        private ExcludedSPAreaBusinessFilterModule _filterModule;
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            // Both casts throw InvalidCastException when the passed module is of another type, so
            // this form cannot be built around a different filter module.
            InternalModule = (IUIModule)businessFilterModule;
            _filterModule = (ExcludedSPAreaBusinessFilterModule)InternalModule;
        }
        public ExcludedSPAreaBusinessFilterForm(IBusinessFilterModule businessFilterModule) : base(businessFilterModule)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so _filterModule is null until then. ClearFilter and
            // SaveFilter depend on it being set.
            InitializeModule(businessFilterModule);
        }

        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }

        protected override void SaveFilter()
        {
            _filterModule.SaveFilter();
        }
    }
}
