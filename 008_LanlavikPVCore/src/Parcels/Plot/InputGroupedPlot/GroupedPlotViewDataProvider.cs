/*
 * Supplies lookup data for a grouped plot view: islets matching the module's filter, a city by id,
 * and two values read from the view's PAC plot. Queries go through the injected islet and location
 * providers, and each result passes through the view's CheckBusinessResult, where a failed check
 * yields an empty list or null.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot
{
    public sealed class GroupedPlotViewDataProvider : IGroupedPlotViewDataProvider
    {
        private readonly ILookupIsletDataProvider _isletProvider;
        private readonly ILocationDataProvider _locationProvider;
        private readonly GroupedPlotView _groupedPlotView;

        private GroupedPlotViewDataProvider() { }

        public GroupedPlotViewDataProvider(ILookupIsletDataProvider isletProvider, ILocationDataProvider locationProvider, GroupedPlotView groupedPlotView)
        {
            _isletProvider = isletProvider;
            _locationProvider = locationProvider;
            _groupedPlotView = groupedPlotView;
        }

        public List<LookupIslet> GetIslets()
        {
            InputGroupedPlotModule module = _groupedPlotView.Module as InputGroupedPlotModule;

            // Duplicate ids collapse here, and an empty filter returns an empty list without
            // querying the provider.
            HashSet<Guid?> setOfIsletIds = new HashSet<Guid?>(module.GroupedPlotFilter.IsletIds);

            if (setOfIsletIds.Count == 0)
            {
                return new List<LookupIslet>();
            }

            // Null and empty Guids are dropped from IdsToLoad. A filter of {null, g1, g1} gives
            // IdsToLoad {g1}, and one holding only null still reaches the query with no ids to
            // load.
            LookupIsletQuery query = new LookupIsletQuery()
            {
                IdsToLoad = new HashSet<Guid>(setOfIsletIds.Where(item => !GuidHelper.IsNullOrEmpty(item)).Select(item => item.Value)),
                FarmIds = new List<Guid>(module.GroupedPlotFilter.FarmIds),
                HarvestYearId = module.GroupedPlotFilter.HarvestYearId
            };

            BusinessResult<IEnumerable<LookupIslet>> res = _isletProvider.GetEntities(query);
            if (!_groupedPlotView.CheckBusinessResult(res))
            {
                return new List<LookupIslet>();
            }
            return new List<LookupIslet>(res.Value);
        }

        public City GetCity(string cityId)
        {
            // A null or empty id returns null without calling the location provider.
            if (string.IsNullOrEmpty(cityId))
            {
                return null;
            }

            BusinessResult<City> res = _locationProvider.GetUserCityFromId(cityId);
            if (!_groupedPlotView.CheckBusinessResult(res))
            {
                return null;
            }

            return res.Value;
        }

        public AgriculturalSurfaceCategory? GetAgriculturalSurfaceCategory()
        {
            // Yields null when PlotPAC or its PACCrop is null.
            return _groupedPlotView.PlotPAC?.PACCrop?.AgriculturalSurfaceCategory;
        }

        public bool? GetPPConversion()
        {
            return _groupedPlotView.PlotPAC?.PPConversion;
        }
    }
}
