/*
 * Code-behind for the operation price business filter form; it passes clear and save requests to
 * the OperationPriceBusinessFilterModule it was built with.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// Logique d'interaction pour OperationPriceBusinessFilterForm.xaml
    /// </summary>
    public partial class OperationPriceBusinessFilterForm : BusinessFilterForm
    {
        private OperationPriceBusinessFilterModule _filterModule;

        /// <summary>
        /// Ajout du UIModule
        /// </summary>
        /// <param name="filterModule"></param>
        private void InitializeModule(IBusinessFilterModule filterModule)
        {
            // Both casts throw InvalidCastException if the module passed in is not an
            // OperationPriceBusinessFilterModule; InternalModule is set first and _filterModule is
            // read back from it.
            InternalModule = (IUIModule)filterModule;
            _filterModule = (OperationPriceBusinessFilterModule)InternalModule;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public OperationPriceBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            // InitializeComponent runs before the module is stored, and ClearFilter and SaveFilter
            // depend on _filterModule being set here.
            this.InitializeComponent();
            InitializeModule(filterModule);
        }

        /// <summary>
        /// Vide le filtre
        /// </summary>
        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }

        /// <summary>
        /// Enregistre le filtre
        /// </summary>
        protected override void SaveFilter()
        {
            _filterModule.SaveFilter();
        }
    }
}
