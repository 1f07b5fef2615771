using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.City
{
    /// <summary>A city of the farm's lists: name, code, country and region codes.</summary>
    public class CityPV
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string CountryCode { get; set; }

        public string RegionLevel1LocationCode { get; set; }

        public string RegionLevel2LocationCode { get; set; }

        public short IsVisible { get; set; }

        /// <summary>Identifier of the city in the national referential.</summary>
        public string NationalCityId { get; set; }

        public string NationalCityCode { get; set; }

        public string PostalCode { get; set; }

        public Guid RegionLevel1LocationId { get; set; }

        public Guid RegionLevel2LocationId { get; set; }

        /// <summary>1 when the city comes from the referential.</summary>
        public short IsReferential { get; set; }

        /// <summary>Aspect the item is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        /// <summary>Name of the city's level 2 region (department), in the user's language.</summary>
        public string RegionLevel2LocationName { get; set; }

        /// <summary>The city's outline on the map, if any.</summary>
        public Guid? MapObjectId { get; set; }
    }
}
