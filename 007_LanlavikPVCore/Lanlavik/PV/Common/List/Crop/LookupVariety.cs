/*
 * A lookup entry for a crop variety keyed by a Guid, with its codes, an optional national variety
 * link, its botanical species, a map Aspect and short flags. BotanicalSpecies holds a whole object
 * rather than the int species ids used by other lookups here.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVariety
    {
        public Guid Id { get; set; }

        public Guid? DefaultPACSpecificationId { get; set; }

        public string Code { get; set; }

        public string SiexCode { get; set; }

        public Guid? NationalVarietyId { get; set; }

        public string NationalVarietyCode { get; set; }

        public BotanicalSpecies BotanicalSpecies { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public short IsReferential { get; set; }

        public Aspect Aspect { get; set; }

        /// <summary>1 when the variety is used (its name is shown bold), else 0.</summary>
        public short IsUsed { get; set; }
    }
}
