using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>An active substance as a lookup lists it, with its ceiling per plot surface in the surface unit of the settings.</summary>
    public class LookupActiveSubstance
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public decimal? MaxPlotQuantity { get; set; }

        public Guid MaxPlotQuantityUnitId { get; set; }

        /// <summary>Referential (the Lanlavik domain's) or User.</summary>
        public DataKinds DataKind { get; set; }
    }
}
