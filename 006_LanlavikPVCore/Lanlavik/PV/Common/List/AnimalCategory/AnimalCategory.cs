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

        /// <summary>Identifier in the national referential; null for a farm's own category.</summary>
        public Guid? NationalId { get; set; }

        /// <summary>Livestock units (LU) of one animal.</summary>
        public decimal? LivestockUnit { get; set; }

        /// <summary>Nitrogen excreted by one animal a year.</summary>
        public decimal? N { get; set; }

        /// <summary>Phosphorus excreted by one animal a year.</summary>
        public decimal? P { get; set; }

        /// <summary>Potassium excreted by one animal a year.</summary>
        public decimal? K { get; set; }

        /// <summary>Manageable nitrogen of one animal a year.</summary>
        public decimal? NManageable { get; set; }

        /// <summary>1 when the manageable nitrogen is used instead of N.</summary>
        public short IsNManageableUsed { get; set; }

        /// <summary>Milk produced by one animal a year.</summary>
        public int? MilkProduction { get; set; }

        /// <summary>Concentrate fed to one animal a year.</summary>
        public decimal? TotalConcentrate { get; set; }
    }
}
