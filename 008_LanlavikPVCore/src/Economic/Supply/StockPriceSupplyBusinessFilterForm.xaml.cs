/*
 * Filter form for stock price supply data that hands the IBusinessFilterModule it receives to its
 * base and keeps a typed reference to that module. Saving and clearing the filter are delegated to
 * that module.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Interaction logic for StockPriceSupplyBusinessFilterForm.xaml
    /// </summary>
    public partial class StockPriceSupplyBusinessFilterForm : BusinessFilterForm
    {
        #region Private field(s)

        private StockPriceSupplyBusinessFilterModule _filterModule;

        #endregion Private field(s)

        ///<summary>
        /// method used to initialize the module.
        ///</summary>
        ///<param name="businessFilterModule"></param>
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            InternalModule = (Lanlavik.Windows.Data.Internal.IUIModule)businessFilterModule;
            // The cast throws InvalidCastException when the supplied module is not a
            // StockPriceSupplyBusinessFilterModule.
            this._filterModule = (StockPriceSupplyBusinessFilterModule)InternalModule;
        }

        #region Constructors

        public StockPriceSupplyBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            InitializeComponent();
            // SaveFilter and ClearFilter dereference _filterModule, so they can only work once
            // this call has completed.
            InitializeModule(filterModule);
        }

        #endregion Constructors

        protected override void SaveFilter()
        {
            _filterModule.SaveFilter();
        }

        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }
    }
}
