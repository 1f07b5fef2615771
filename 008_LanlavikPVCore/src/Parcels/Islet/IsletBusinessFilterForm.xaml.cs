/*
 * Holds the islet business filter form. The constructor hands the module to the base form, builds
 * the components, then stores the module as InternalModule and keeps it typed as
 * IsletBusinessFilterModule. While doing so it gives the filter item's Area the plot-kind surface
 * unit for the Area type. ClearFilter passes the call on to that typed module.
 */
namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Lanlavik.Data;
    using Lanlavik.PV.Core.BusinessFilter;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;

    /// <summary>
    /// Formulaire du filtre d'Ilot
    /// </summary>
    public partial class IsletBusinessFilterForm
    {
        #region Fields

        private IsletBusinessFilterModule _filterModule;
        #endregion Fields

        #region Instances

        /// <summary>
        /// Initializes a new instance of the <see cref="IsletBusinessFilterForm"/> class.
        /// </summary>
        /// <param name="filterModule">Module de filtre</param>
        public IsletBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            this.InitializeComponent();
            this.InitializeModule(filterModule);
        }
        #endregion Instances

        #region Gestion des évènements
        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            this.InternalModule = (IUIModule)businessFilterModule;

            // Direct cast: a module that is not an IsletBusinessFilterModule throws
            // InvalidCastException here.
            _filterModule = (IsletBusinessFilterModule)InternalModule;
            BusinessResult result;
            // The unit loaded from the unit service is assigned to the current filter item's Area.
            // The BusinessResult out value is not read.
            _filterModule.CurrentItem.Area.Unit = ServiceProviderHelper<Common.List.Unit.ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(Common.Parcels.PlotKindSurfaceUnitType.Area, out result);
        }

        /// <summary>
        /// Clear filter
        /// </summary>
        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }
        #endregion Gestion des évènements
    }
}
