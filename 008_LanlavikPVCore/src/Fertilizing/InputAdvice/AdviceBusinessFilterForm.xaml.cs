/*
 * Backs the advice filter form by passing the filter module to the base form, building the XAML
 * content and then keeping the module cast to its concrete type. Clearing the filter is left to
 * the module, which owns the filter entity.
 */
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.CompanyLabor;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Fertilizing.InputAdvice
{
    /// <summary>
    /// Logique d'interaction pour AdviceBusinessFilterForm.xaml
    /// </summary>
    public partial class AdviceBusinessFilterForm : BusinessFilterForm
    {
        private AdviceBusinessFilterModule _filterModule;

        /// <summary>
        /// The module must implement IUIModule and be an AdviceBusinessFilterModule, or a cast
        /// throws InvalidCastException. _filterModule is read back from InternalModule, so both
        /// fields refer to the same object.
        /// </summary>
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            this.InternalModule = (IUIModule)businessFilterModule;
            _filterModule = (AdviceBusinessFilterModule)InternalModule;
        }

        public AdviceBusinessFilterForm(IBusinessFilterModule filterModule) : base(filterModule)
        {

            InitializeComponent();
            InitializeModule(filterModule);
        }

        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }
    }
}
