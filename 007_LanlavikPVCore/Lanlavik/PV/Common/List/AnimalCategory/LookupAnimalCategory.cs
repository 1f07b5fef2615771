/*
 * Holds one animal category as read for lookups: its Guid Id and Name, its kind and livestock kind
 * ids, nutrient and livestock unit values, flags, a code and display data. The decimal values are
 * nullable, so a missing value stays null rather than becoming zero, and the flags are shorts
 * rather than bools.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int AnimalCategoryKindId { get; set; }

        /// <summary>
        /// Holds the kind's image id as a string, whereas equipment kinds hold their image ids as
        /// Guids.
        /// </summary>
        public string AnimalCategoryKindImageId { get; set; }

        public int LivestockKindId { get; set; }

        public decimal? N { get; set; }

        public decimal? NManageable { get; set; }

        public decimal? P { get; set; }

        public decimal? K { get; set; }

        public decimal? LivestockUnit { get; set; }

        public short IsNManageableUsed { get; set; }

        public short IsLocked { get; set; }

        public short IsVisible { get; set; }

        public string Code { get; set; }

        public short IsReferential { get; set; }

        public string AnimalCategoryKindName { get; set; }

        /// <summary>
        /// A nullable int, while TotalConcentrate next to it is a nullable decimal.
        /// </summary>
        public int? MilkProduction { get; set; }

        public decimal? TotalConcentrate { get; set; }

        public AnimalCategoryPERDisplay Display { get; set; }
    }
}
