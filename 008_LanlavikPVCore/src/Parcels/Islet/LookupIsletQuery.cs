/*
 * Criteria for islet lookups keyed by Guid. It has only auto-properties and no logic, so every
 * value is whatever the caller sets.
 */
#region Using clauses

using Lanlavik.PV.Common.Lookup;
using System;
using System.Collections.Generic;

#endregion Using clauses

#pragma warning disable 1591

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public class LookupIsletQuery : LookupFilterBase<Guid>
    {
        public LookupIsletQuery() { }

        #region Properties

        /// <summary>
        /// Stays null until a caller assigns it, because the constructor sets nothing.
        /// </summary>
        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool CanUserAddIslet { get; set; }

        public bool UsedPlotOnly { get; set; }

        public bool UsedSIEOnly { get; set; }

        public bool OnlyWithGeometry { get; set; }

        public string PlotName { get; set; }
        public string PlotCityId { get; set; }

        #endregion Properties
    }
}
