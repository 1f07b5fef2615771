/*
 * A lookup entry for a motivation keyed by a Guid, with short visibility and referential flags, a
 * code string and an optional int FunctionnalRightId.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Motivation
{
    public class LookupMotivation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public short IsReferential { get; set; }

        public string SiexCode { get; set; }

        public int? FunctionnalRightId { get; set; }
    }
}
