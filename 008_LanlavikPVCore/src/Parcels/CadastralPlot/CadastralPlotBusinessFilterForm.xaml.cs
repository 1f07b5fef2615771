using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Source code : form for filters on cadastral plot
    /// </summary>
    public partial class CadastralPlotBusinessFilterForm : BusinessFilterForm
    {
        // Module du filtre métier
        private CadastralPlotBusinessFilterModule _filterModule;

        #region Private Methods

        /// <summary>
        /// Méthode pour initialiser le module.
        /// </summary>
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            InternalModule = (IUIModule)businessFilterModule;

            // The cast throws InvalidCastException unless the module passed in is a
            // CadastralPlotBusinessFilterModule, so this form only works with that module type.
            _filterModule = (CadastralPlotBusinessFilterModule)InternalModule;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe CadastralPlotBusinessFilterForm
        /// </summary>
        /// <param name="filterModule">Module du filtre métier</param>
        public CadastralPlotBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so _filterModule stays null until the constructor
            // ends; ClearFilter depends on it being set.
            InitializeModule(filterModule);
        }

        #endregion

        #region BusinessFilterForm Members

        /// <summary>
        /// Réinitialisation du critère de recherche.
        /// </summary>
        public override void ClearFilter()
        {
            // Clearing is passed to the module, which holds the search criteria; the form keeps
            // none of its own.
            _filterModule.ClearFilter();
        }

        #endregion
    }
}
