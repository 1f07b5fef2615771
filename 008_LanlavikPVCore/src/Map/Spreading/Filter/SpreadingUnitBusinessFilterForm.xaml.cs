using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.Map.Spreading.Filter.SpreadingUnitBusinessFilter;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Filtre des unités d'épandage
    /// </summary>
    public partial class SpreadingUnitBusinessFilterForm : BusinessFilterForm
    {
        /// <summary>
        /// Specialized module.
        /// </summary>
        SpreadingUnitBusinessFilterModule _filterModule;

        /// <summary>
        /// Initialize module.
        /// </summary>
        /// <param name="businessFilterModule"></param>
        void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            // The module must be a spreading unit filter module that is also an IUIModule. Any
            // other module makes one of these casts throw when the form is built.
            InternalModule = (IUIModule)businessFilterModule;
            _filterModule = (SpreadingUnitBusinessFilterModule)InternalModule;
        }

        /// <summary>
        /// Initializes a new instance of the SpreadingUnitBusinessFilterForm class.
        /// </summary>
        /// <param name="filterModule">Module du filtre</param>
        public SpreadingUnitBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            // The XAML is loaded before the module is attached, so the filter controls exist
            // before the module is set on the form.
            InitializeComponent();
            InitializeModule(filterModule);
        }

        /// <summary>
        /// Sauvegarde les valeurs du filtre.
        /// </summary>
        protected override void SaveFilter()
        {
            // Saving calls the module method, which currently leaves the filter as it is.
            _filterModule.SaveFilter();
        }

        /// <summary>
        /// Clears the filter.
        /// </summary>
        public override void ClearFilter()
        {
            // This leaves the reset to the module, which empties the lists, the grassing gap and
            // the area, then commits if the item is valid.
            _filterModule.ClearFilter();
        }
    }
}
