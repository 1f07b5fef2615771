/*
 * A lookup entry for a PAC crop, bounded by a required StartingYear and a nullable EndingYear. It
 * lists its linked botanical species ids, its PAC specification category, kind and default
 * specification, its agricultural surface and eco plan categories, and a map Aspect. Flags such as
 * IsVarietyRequired are shorts.
 */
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

        /// <summary>
        /// Has no initializer, so it stays null until assigned and code that reads it must check
        /// for null first.
        /// </summary>
        public List<int> BotanicalSpeciesIds { get; set; }

        public PACSpecificationCategory PACSpecificationCategory { get; set; }

        public Guid? DefaultPACSpecificationId { get; set; }

        public Guid? PACSpecificationKindId { get; set; }

        public AgriculturalSurfaceCategory AgriculturalSurfaceCategory { get; set; }

        public short NeedAdditionalData { get; set; }

        public Aspect Aspect { get; set; }

        public short? PACEcoPlanCategoryId { get; set; }

        public short IsVisible { get; set; }
    }
}
