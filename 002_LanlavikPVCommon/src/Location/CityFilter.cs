using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Common.Location
{
    /// <summary>Filter of the city lookup: by ids (the collection loading levels) or by the parts of an address
    /// (LocationFilter), and optionally only the cities used by the plots, islets, cadastral plots or fertilized plots of
    /// a harvest year (of some farms), or by the farms of some companies.</summary>
    public class CityFilter : LookupFilterBase<Guid>
    {
        /// <summary>The parts of an address the cities start with or equal (code, name, postal code, regions, country).</summary>
        public LocationFilter LocationFilter { get; set; }

        /// <summary>True when the country code of LocationFilter restricts the cities.</summary>
        public bool IsFilteredByCountry { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInIsletOnly { get; set; }

        public bool IsUsedInCadastralPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public bool IsUsedInFarmOnly { get; set; }

        /// <summary>The farms whose plots, islets... the used cities are taken from; empty for every farm.</summary>
        public List<Guid> FarmIds { get; set; } = new List<Guid>();

        /// <summary>The companies whose farms the used cities are taken from (IsUsedInFarmOnly); none for every company.</summary>
        public List<Guid> CompanyIds { get; set; }

        /// <summary>The harvest year of the plots, islets... the used cities are taken from.</summary>
        public Guid HarvestYearId { get; set; }

        public string CountryCodeISO { get; set; }

        /// <summary>The INSEE code of the city asked for (the city of a farm labor's birthplace...).</summary>
        public string InseeCode { get; set; }

        public List<string> RegionsLevel1Codes { get; set; }

        /// <summary>The names of the farms' cities (of a location lookup's product filter).</summary>
        public List<string> FarmCityNames { get; set; }

        /// <summary>The names of the plots' cities (of a location lookup's product filter).</summary>
        public List<string> PlotCityNames { get; set; }

    }
}
