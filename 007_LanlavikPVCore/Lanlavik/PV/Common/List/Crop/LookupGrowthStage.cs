/*
 * A lookup entry for a growth stage tied to an int botanical species id and keyed by a Guid. It
 * carries a short Order value and a short IsReferential flag, and its ReferentialId and
 * ReferentialCode may be null when there is no referential link.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupGrowthStage
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public short IsReferential { get; set; }

        public string Name { get; set; }

        public short Order { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public Guid? ReferentialId { get; set; }

        public string ReferentialCode { get; set; }

        public string SiexCode { get; set; }
    }
}
