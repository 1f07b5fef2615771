namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Parcels.Islet;
    using System.Diagnostics.CodeAnalysis;
    using Lanlavik.Data;

    /// <summary>
    /// Provider of plot form elements
    /// </summary>
    public sealed class PlotViewDataProvider : IPlotViewDataProvider
    {
        private readonly ILookupIsletDataProvider _isletProvider;
        private readonly ILocationDataProvider _locationProvider;
        private readonly PlotView _plotView;

        private PlotViewDataProvider()
        {
        }

        /// <summary>
        /// Constructs a new datas provider for the plot view.
        /// </summary>
        /// <param name="isletProvider">The islet data provider.</param>
        /// <param name="locationProvider">The location data provider.</param>
        /// <param name="plotView">The plot view to provide its datas.</param>
        public PlotViewDataProvider(ILookupIsletDataProvider isletProvider, ILocationDataProvider locationProvider, PlotView plotView)
        {
            _isletProvider = isletProvider;
            _locationProvider = locationProvider;
            _plotView = plotView;
        }

        /// <summary>
        /// Retrieves the islet corresponding to the local islet identifier of the plot.
        /// </summary>
        /// <returns>The islet, or otherwise; null.</returns>
        public LookupIslet GetIslet()
        {
            // Without an islet id or a module, the islet is not queried and the result is null.
            if (_plotView.PlotDescription.IsletId.IsNullOrEmpty() || _plotView.Module == null)
            {
                return null;
            }

            BusinessResult<LookupIslet> getIsletResult = _isletProvider.GetEntity(_plotView.PlotDescription.IsletId.Value);

            // A failed lookup goes through the view's business result check and yields null
            // instead of a partial value.
            if (!this._plotView.CheckBusinessResult(getIsletResult))
            {
                return null;
            }

            return getIsletResult.Value;
        }

        /// <summary>
        /// Retrieves the city identifier of the islet corresponding to the local islet identifier of the plot.
        /// </summary>
        public string GetIsletCityId()
        {
            // Null when no islet is found, so callers must accept a missing city id.
            return this.GetIslet()?.CityId;
        }

        /// <summary>
        /// Retrieves the city corresponding to the city identifier of the islet corresponding to the local islet identifier of the plot.
        /// </summary>
        /// <returns>The city, or otherwise; null.</returns>
        public Progiciel.Data.PostalAddress.City GetIsletCity()
        {
            // Each call runs the islet lookup again through GetIslet; no islet or city id is
            // cached.
            var cityId = this.GetIsletCityId();
            // A null or empty city id skips the location query entirely.
            if (string.IsNullOrEmpty(cityId))
            {
                return null;
            }

            BusinessResult<Progiciel.Data.PostalAddress.City> getCityResult = this._locationProvider.GetUserCityFromId(cityId);

            // A failed city lookup also goes through the view's check and yields null.
            if (!this._plotView.CheckBusinessResult(getCityResult))
            {
                return null;
            }

            return getCityResult.Value;
        }

        /// <summary>
        /// Retrieves the agricultural surface category of the plot crop.
        /// </summary>
        /// <returns>Value of the agricultural surface category of the plot crop, otherwise; null.</returns>
        public AgriculturalSurfaceCategory? GetAgriculturalSurfaceCategory()
        {
            // Null when the PAC data, its crop or the category is missing.
            return this._plotView.PlotPAC?.PACCrop?.AgriculturalSurfaceCategory;
        }

        /// <summary>
        /// Retrieves the indicator of plot for the conversion into permanent grassland.
        /// </summary>
        /// <returns>Value of the plot for the conversion into permanent grassland, otherwise; null.</returns>
        public bool? GetPPConversion()
        {
            // Null when the plot has no PAC data, as well as when the indicator itself is unset.
            return this._plotView.PlotPAC?.PPConversion;
        }
    }
}
