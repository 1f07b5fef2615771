using System;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>A burying (incorporation) mode of a spread effluent, from the farm's lists.</summary>
    public class BurryingMode
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own mode.</summary>
        public Guid? NationalId { get; set; }
    }
}
