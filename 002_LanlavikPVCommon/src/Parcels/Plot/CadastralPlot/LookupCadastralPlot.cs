/*
 * Holds one cadastral plot row for lookup lists, tied to a city, a farm and a farm group by
 * non-nullable ids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.CadastralPlot
{
    /// <summary>A cadastral plot as the lookup lists show it.</summary>
    public class LookupCadastralPlot
    {
        public Guid Id { get; set; }

        public Guid CityId { get; set; }

        public string CityName { get; set; }

        public string Comment { get; set; }

        public string ContractNumber { get; set; }

        public int? Enclosure { get; set; }

        /// <summary>
        /// Nullable like StartingHarvestYearId, so either bound may be open; nothing here checks
        /// that the start precedes the end.
        /// </summary>
        public Guid? EndingHarvestYearId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid FarmId { get; set; }

        public string Locality { get; set; }

        public Guid? MapObjectId { get; set; }

        public int? Order { get; set; }

        public string PlanNumber { get; set; }

        public string Section { get; set; }

        public Guid? StartingHarvestYearId { get; set; }

        /// <summary>
        /// Nullable, so an unknown surface stays distinct from zero.
        /// </summary>
        public decimal? Surface { get; set; }
    }
}
