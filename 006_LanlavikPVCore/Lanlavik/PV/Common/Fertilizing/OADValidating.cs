using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Validation, by a farm labor, of the fertilizing advice of an OAD tool for a farm and harvest year.</summary>
    public class OADValidating
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public OADValidateFertilizingKind OADValidateFertilizingKind { get; set; }

        /// <summary>Date and time of the validation.</summary>
        public DateTime ValidatingDateFull { get; set; }

        /// <summary>The farm labor (third) who validated.</summary>
        public Guid ThirdId { get; set; }
    }
}
