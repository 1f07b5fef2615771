using System;

using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>Filter of the active substance restrictions: at <see cref="LoadingLevel.PerSpecification"/>, those of one
    /// specification.</summary>
    public class ActiveSubstanceRestrictionFilter
    {
        public LoadingLevel LoadingLevel { get; set; }

        public Guid SpecificationId { get; set; }
    }
}
