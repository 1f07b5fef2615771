using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    /// <summary>
    /// The harvest years of the domain, loaded through <see cref="ILoadListService.LoadHarvestYears"/> and kept by id; the
    /// navigation between them (previous and next year) goes by year.
    /// </summary>
    public class LookupHarvestYearDataProvider : DataProviderBase<Guid, LookupHarvestYear, LookupHarvestYearFilter>
    {
        /// <summary>One provider for the whole application, filled at start by the loading list manager.</summary>
        public static readonly BusinessDataProviderDescription<LookupHarvestYearDataProvider> ApplicationDescription = new BusinessDataProviderDescription<LookupHarvestYearDataProvider>(ObjectScope.Application);

        /// <summary>One provider per context owner.</summary>
        public static readonly BusinessDataProviderDescription<LookupHarvestYearDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupHarvestYearDataProvider>(ObjectScope.Context);

        protected override IEnumerable<LookupHarvestYear> LoadEntities(LookupHarvestYearFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadHarvestYears(parameters, out businessResult);
        }

        /// <summary>With <see cref="LookupHarvestYearFilter.GetOnlyVisible"/>, the visible harvest years alone.</summary>
        protected override IEnumerable<LookupHarvestYear> GetDisplayableEntities(IEnumerable<LookupHarvestYear> values, LookupHarvestYearFilter parameters)
        {
            return parameters != null && parameters.GetOnlyVisible ? values.Where(item => item.IsVisible == 1) : values;
        }

        /// <summary>
        /// The id of the harvest year before (<see cref="NavigationMode.Previous"/>) or after (<see cref="NavigationMode.Next"/>)
        /// the one of <paramref name="harvestYearId"/>, among every harvest year (or the visible ones); the id given when
        /// there is none there or with <see cref="NavigationMode.None"/> (the mode when none is given).
        /// </summary>
        public Guid GetHarvestYear(Guid harvestYearId, NavigationMode navigationMode = NavigationMode.None, bool onlyVisible = false)
        {
            List<LookupHarvestYear> harvestYears = GetOrderedHarvestYears(onlyVisible);
            LookupHarvestYear current = GetEntity(harvestYearId);
            if (current == null || navigationMode == NavigationMode.None)
                return harvestYearId;

            LookupHarvestYear found = navigationMode == NavigationMode.Previous
                ? harvestYears.LastOrDefault(item => item.YearId < current.YearId)
                : harvestYears.FirstOrDefault(item => item.YearId > current.YearId);
            return found?.Id ?? harvestYearId;
        }

        /// <summary>Whether no harvest year (or no visible one) comes after the one of that id.</summary>
        public bool IsLastHarvestYear(Guid harvestYearId, bool onlyVisible = false)
        {
            LookupHarvestYear current = GetEntity(harvestYearId);
            return current != null && GetOrderedHarvestYears(onlyVisible).All(item => item.YearId <= current.YearId);
        }

        /// <summary>Whether no harvest year (or no visible one) comes before the one of that id.</summary>
        public bool IsFirstHarvestYear(Guid harvestYearId, bool onlyVisible = false)
        {
            LookupHarvestYear current = GetEntity(harvestYearId);
            return current != null && GetOrderedHarvestYears(onlyVisible).All(item => item.YearId >= current.YearId);
        }

        private List<LookupHarvestYear> GetOrderedHarvestYears(bool onlyVisible)
        {
            IEnumerable<LookupHarvestYear> harvestYears = GetEntities(new LookupHarvestYearFilter { GetOnlyVisible = onlyVisible, LoadingLevel = LoadingLevel.All }, out BusinessResult _);
            return (harvestYears ?? Enumerable.Empty<LookupHarvestYear>()).OrderBy(item => item.YearId).ToList();
        }
    }
}
