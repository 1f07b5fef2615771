using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>A group of crops a fertilization ceiling applies to, with its mineral, organic and total N, P, K ceilings.</summary>
    public class FertiCeilingCropGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<Guid> CropIds { get; set; }

        public decimal? MineralN { get; set; }

        public decimal? MineralP { get; set; }

        public decimal? MineralK { get; set; }

        public decimal? OrganicN { get; set; }

        public decimal? OrganicP { get; set; }

        public decimal? OrganicK { get; set; }

        public decimal? TotalN { get; set; }

        public decimal? TotalP { get; set; }

        public decimal? TotalK { get; set; }
    }
}
