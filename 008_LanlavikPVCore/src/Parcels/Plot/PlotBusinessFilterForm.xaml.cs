/*
 * A plot business filter form that hands saving and clearing to its PlotBusinessFilterModule. The
 * constructor stores the module both as the form's InternalModule and as a typed field. This lets
 * SaveFilter and ClearFilter call the module directly.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using global::Lanlavik.PV.Core.BusinessFilter;
    using global::Lanlavik.Windows.Data.Internal;
    using System.Windows;

    /// <summary>
    /// Interaction logic for PlotBusinessFilterForm.xaml
    /// </summary>
    public  partial class PlotBusinessFilterForm : BusinessFilterForm
    {
        #region Fields

        private PlotBusinessFilterModule _filterModule;
        #endregion Fields

        #region Constructors

        public PlotBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            this.InitializeComponent();
            this.InitializeModule(filterModule);
        }
        #endregion Constructors

        #region Methods

        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            // Both casts are explicit, so a module that is not a PlotBusinessFilterModule throws
            // InvalidCastException during construction.
            this.InternalModule = (IUIModule)businessFilterModule;
            this._filterModule = (PlotBusinessFilterModule)this.InternalModule;
        }

        protected override void SaveFilter()
        {
            this._filterModule.SaveFilter();
        }

        public override void ClearFilter()
        {
            this._filterModule.ClearFilter();
        }
        #endregion Methods
    }
}
