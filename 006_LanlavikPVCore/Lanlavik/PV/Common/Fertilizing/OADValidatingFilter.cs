using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Selects the OAD validations of a farm, harvest year and tool.</summary>
    public class OADValidatingFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public OADValidateFertilizingKind OADValidateFertilizingKind { get; set; }
    }
}
