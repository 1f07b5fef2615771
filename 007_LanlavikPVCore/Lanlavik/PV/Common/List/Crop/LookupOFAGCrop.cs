/*
 * A lookup entry for an OFAG crop: a Guid Id, a Code and a Name, a grouping item name, an optional
 * use category and an optional ending year, and a set of flags. Unlike most lookups here, its
 * flags are real bools rather than shorts.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupOFAGCrop
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public bool IsSpecial { get; set; }

        public bool IsSpreadingProhibited { get; set; }

        public string GroupingItemName { get; set; }

        public int? UseCategoryId { get; set; }

        public int? EndingYear { get; set; }

        public bool IsSAU { get; set; }

        public bool IsTO { get; set; }

        public bool IsTA { get; set; }

        public bool IsSFE { get; set; }

        public bool IsSPB { get; set; }
    }
}
