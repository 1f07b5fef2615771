/*
 * Code-behind for the other-supply filter form. It keeps a typed reference to its filter module
 * and passes save and clear requests on to it. The module must be an
 * OtherSupplyBusinessFilterModule, or the constructor's cast throws.
 */
using System.Windows;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Supply.OtherSupply.OtherSupplyBusinessFilter;
using Lanlavik.Windows.Data.Internal;
using IUIModule = Lanlavik.Windows.Data.Internal.IUIModule;

namespace Lanlavik.PV.Core.Supply.OtherSupply {
    /// <summary>
    /// Formulaire de filtre sur les autres produits.
    /// </summary>
    public partial class OtherSupplyBusinessFilterForm : BusinessFilterForm {
        private OtherSupplyBusinessFilterModule _filterModule;

        #region Methods
        #region Private

        #region Initialize

        #region Module

        /// <summary>
        /// The module is stored twice: as the base's InternalModule, and as a typed field so the
        /// overrides below can call the module's own SaveFilter and ClearFilter.
        /// </summary>
        private void InitializeModule(IBusinessFilterModule businessFilterModule) {
            InternalModule = (IUIModule)businessFilterModule;
            _filterModule = (OtherSupplyBusinessFilterModule)InternalModule;
        }
        #endregion

        #endregion

        public OtherSupplyBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule) {
            // The XAML components are built before the module is attached. SaveFilter and
            // ClearFilter rely on _filterModule, which is only set here.
            InitializeComponent();
            InitializeModule(filterModule);
        }

        #endregion

        #region Protected
        
        protected override void SaveFilter() {
            _filterModule.SaveFilter();
        }

        #endregion

        #endregion

        #region Public
        
        public override void ClearFilter() {
            _filterModule.ClearFilter();
        }

        #endregion
    }
}
