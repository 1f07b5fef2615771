using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A PAC specification of a plot associated with an islet: the plot, its PAC crop, number and surface.</summary>
    public class LookupPACAssociatedPlotSpecification
    {
        public Guid Id { get; set; }

        public Guid IsletId { get; set; }

        public string Name { get; set; }

        public string PACCropName { get; set; }

        public int? PACNumber { get; set; }

        public string Surface { get; set; }
    }
}
