/*
 * Code-behind of the filter form for specific credits and costs. After building its XAML
 * components, it keeps the module passed in both as the base's internal module and as a typed
 * OtherCreditCostBusinessFilterModule, to which resetting the filter is delegated.
 */
namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using BusinessFilter;

    /// <summary>
    /// Vue du filtre des recettes et dépenses spécifiques
    /// </summary>
    public partial class OtherCreditCostBusinessFilterForm : BusinessFilterForm
    {
        #region Champs privés

        private OtherCreditCostBusinessFilterModule _filterModule;

        #endregion

        #region Méthodes privées

        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            this.InternalModule = (Windows.Data.Internal.IUIModule)businessFilterModule;
            // Both casts throw InvalidCastException unless the module passed is an
            // OtherCreditCostBusinessFilterModule.
            this._filterModule = (OtherCreditCostBusinessFilterModule)this.InternalModule;
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur de la vue
        /// </summary>
        /// <param name="filterModule">Module associé</param>
        public OtherCreditCostBusinessFilterForm(IBusinessFilterModule filterModule) : base(filterModule)
        {
            this.InitializeComponent();
            this.InitializeModule(filterModule);
        }
        public override void ClearFilter()
        {
            this._filterModule.ClearFilter();
        }

        #endregion
    }
}
