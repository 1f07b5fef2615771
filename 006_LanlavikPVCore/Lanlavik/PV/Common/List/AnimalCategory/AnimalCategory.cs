using System;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>An animal category of the farm's livestock.</summary>
    public class AnimalCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Kind of the category; 0 when not chosen.</summary>
        public int AnimalCategoryKindId { get; set; }

        /// <summary>Kind of livestock; 0 when not chosen.</summary>
        public int LivestockKindId { get; set; }

        public short IsLocked { get; set; }

        /// <summary>1 when the item is offered in the lists, 0 when hidden.</summary>
        public short IsVisible { get; set; }
    }
}
