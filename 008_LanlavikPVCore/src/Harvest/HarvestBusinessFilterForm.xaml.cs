/*
 * Hosts the harvest filter module in a form. The constructor builds the XAML components first and
 * then stores the module twice: once as the base form's module and once as the harvest-specific
 * module. ClearFilter is forwarded to the harvest-specific copy.
 */
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Harvest.HarvestBusinessFilter;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Harvest
{
    public partial class HarvestBusinessFilterForm : BusinessFilterForm
    {
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            this.InternalModule = (IUIModule)businessFilterModule;
            // This cast throws unless the module passed to the constructor is a
            // HarvestBusinessFilterModule.
            this._filterModule = (HarvestBusinessFilterModule)this.InternalModule;
        }

        public HarvestBusinessFilterForm(IBusinessFilterModule filterModule) : base(filterModule)
        {
            this.InitializeComponent();
            this.InitializeModule(filterModule);
        }

        public override void ClearFilter()
        {
            this._filterModule.ClearFilter();
        }

        private HarvestBusinessFilterModule _filterModule;
    }
}
