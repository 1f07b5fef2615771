using System;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>A delay of burying (incorporation) of a spread effluent, from the farm's lists.</summary>
    public class BurryingDelay
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own delay.</summary>
        public Guid? NationalId { get; set; }
    }
}
