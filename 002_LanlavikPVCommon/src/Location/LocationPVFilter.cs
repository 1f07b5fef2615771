using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Location
{
    /// <summary>The product's own filter of a postal address lookup (the CustomFilter of its LocationFilter): the kinds of
    /// cities asked for (referential, user...), and, as the city lookup's filter (CityFilter) has them, the cities used by
    /// the plots, islets, cadastral plots, fertilized plots or farms of a harvest year (of some farms or companies), the
    /// cities already chosen (SelectedKeys), and whether a referential city picked may be added to the user's data
    /// (CanCreateUserDataFromReferential); how much to load and the typed text are the lookup filter's.</summary>
    public class LocationPVFilter : LookupFilterBase<Guid>
    {
        /// <summary>True when the country code of the address restricts the cities.</summary>
        public bool IsFilteredByCountry { get; set; }

        /// <summary>The farms whose plots, islets... the used cities are taken from.</summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>The harvest year of the plots, islets... the used cities are taken from.</summary>
        public Guid HarvestYearId { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFarmOnly { get; set; }

        public bool IsUsedInCadastralPlotOnly { get; set; }

        public bool IsUsedInIsletOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        /// <summary>The companies whose farms the cities (and level 2 regions) are taken from; none for every company.</summary>
        public List<Guid> CompanyIds { get; set; }

        /// <summary>The names of the farms' cities.</summary>
        public List<string> FarmCityNames { get; set; }

        /// <summary>The names of the plots' cities.</summary>
        public List<string> PlotCityNames { get; set; }
    }
}
