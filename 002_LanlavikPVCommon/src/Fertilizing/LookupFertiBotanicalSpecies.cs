using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A botanical species of the fertilization referential as a lookup list shows it.</summary>
    public class LookupFertiBotanicalSpecies
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>1 when the species is in a growth stage group of the CAU method.</summary>
        public int IsInGpeStadeCAU { get; set; }
    }
}
