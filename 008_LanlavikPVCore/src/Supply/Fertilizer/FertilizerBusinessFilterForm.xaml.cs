using Lanlavik.PV.Core.BusinessFilter;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Logique d'interaction pour FertilizerBusinessFilterForm.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FertilizerBusinessFilterForm : BusinessFilterForm
    {
        /// <summary>
        /// The field is set only in the constructor, so SaveFilter and ClearFilter depend on the
        /// module having been initialised there.
        /// </summary>
        FertilizerBusinessFilterModule _filterModule;

        /// <summary>
        /// Initialiser le module de filtre dynamique
        /// </summary>
        /// <param name="businessFilterModule"></param>
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            // Casting through object is needed because IBusinessFilterModule and IUIModule are not
            // directly convertible, and it fails if the module does not implement IUIModule.
            InternalModule = (Windows.Data.Internal.IUIModule)(object)businessFilterModule;
            // The module must be a FertilizerBusinessFilterModule, otherwise construction throws
            // an InvalidCastException.
            this._filterModule = (FertilizerBusinessFilterModule)InternalModule;
        }

        #region Constructeur

        /// <summary>
        /// Initialisation du composant
        /// </summary>
        public FertilizerBusinessFilterForm(IBusinessFilterModule filterModule) : base(filterModule)
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the module is set only once the controls
            // exist.
            InitializeModule(filterModule);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Enregistrer le filtre
        /// </summary>
        protected override void SaveFilter()
        {
            _filterModule.SaveFilter();
        }

        /// <summary>
        /// Effacer le filtre
        /// </summary>
        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }
        #endregion Methods
    }
}
