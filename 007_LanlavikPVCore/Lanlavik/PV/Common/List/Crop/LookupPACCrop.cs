using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupPACCrop
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public short IsVarietyRequired { get; set; }

        public int StartingYear { get; set; }

        public int? EndingYear { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public object PACSpecificationCategory { get; set; }

        public Guid? DefaultPACSpecificationId { get; set; }

        public Guid? PACSpecificationKindId { get; set; }

        public object AgriculturalSurfaceCategory { get; set; }

        public object NeedAdditionalData { get; set; }

        public Aspect Aspect { get; set; }

        public short? PACEcoPlanCategoryId { get; set; }

        public bool IsVisible { get; set; }
    }
}
