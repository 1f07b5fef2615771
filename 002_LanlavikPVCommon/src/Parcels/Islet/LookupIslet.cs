using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>An islet as the lookup lists show it: code, names, city, surface (in hectares), counts of its plots and SIEs.</summary>
    public class LookupIslet
    {
        public Guid Id { get; set; }

        public string ANCode { get; set; }

        public Guid AspectId { get; set; }

        public string CityId { get; set; }

        public string CityName { get; set; }

        public int? Code { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public System.Guid? MapObjectId { get; set; }

        public string Name { get; set; }

        public int? PlotCount { get; set; }

        public int? SieCount { get; set; }

        public decimal? SurfaceValue { get; set; }
    }
}
