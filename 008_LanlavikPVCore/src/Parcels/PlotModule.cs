namespace Lanlavik.PV.Core.Parcels
{
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter;

    /// <summary>
    /// Classe représentant le module UI d'une parcelle
    /// </summary>
    public class PlotModule : UIItemModule<PlotFilter, PlotFilterView>
    {
        #region Constructor

        /// <summary>
        /// Has an empty constructor. The filter and view pairing comes entirely from the generic
        /// arguments of the base class.
        /// </summary>
        public PlotModule() {
        }

        #endregion
    }
}
