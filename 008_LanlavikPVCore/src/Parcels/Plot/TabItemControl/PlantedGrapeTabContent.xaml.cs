using System.Windows.Input;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.Windows.Data;
using Microsoft.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// UIControl PlantedGrapeTabContent.xaml 的交互逻辑。
    /// </summary>
    public partial class PlantedGrapeTabContent : Lanlavik.Windows.UIControl
    {
        #region Constructor

        public PlantedGrapeTabContent()
        {
            InitializeComponent();

            xPlantedGrapeDataGrid.MouseDoubleClick += this.XPlantedGrapeDataGrid_MouseDoubleClick;
        }

        /// <summary>
        /// Double-clicking a planted-vine row asks the module to update planted grapes, except when
        /// the click lands in the comment column, which stays editable in place.
        /// </summary>
        private void XPlantedGrapeDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = VisualHelper.SearchInVisualTree<DataGridRow>(e.OriginalSource);

            // A double-click on the row outside any DataGridCell, such as on the row header,
            // is not treated as a click in the comment column.
            if (row != null &&
                row.Item is PlantedGrapeView &&
                VisualHelper.SearchInVisualTree<DataGridCell>(e.OriginalSource)?.Column.DisplayIndex != this.xPlantedGrapeDataGrid.GetColumnByName("xComment").DisplayIndex)
            {
                // Falls back to the module held by the row view when the DataContext is not an
                // InputPlotModule.
                InputPlotModule inputPlotModule = Module ?? ((PlantedGrapeView)row.Item).Module as InputPlotModule;
                // Nothing is updated without a current plot or while a merge is in progress.
                if (inputPlotModule?.CurrentItems.CurrentItem != null && !inputPlotModule.IsMerging)
                {
                    inputPlotModule.UpdatePlantedGrape();
                }
            }
        }

        /// <summary>
        /// Retourne le <see cref="InputPlotModule"/> associé
        /// </summary>
        public InputPlotModule Module { get { return this.DataContext as InputPlotModule; } }

        #endregion Constructor
    }
}
