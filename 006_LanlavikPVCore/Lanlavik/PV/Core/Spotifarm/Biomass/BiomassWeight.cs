using System;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>A biomass weight and the date Spotifarm built it.</summary>
    public class BiomassWeight
    {
        public BiomassWeight(decimal value, DateTime date)
        {
            Value = value;
            Date = date;
        }

        public decimal Value { get; }

        public DateTime Date { get; }
    }
}
