/*
 * A lookup entry for a soil kind keyed by a Guid, linked to an EDI soil kind through its int id
 * and carrying that kind's name. It also has short visibility and system flags and a map Aspect.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupSoilKind
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int EDISoilKind { get; set; }

        public short IsVisible { get; set; }

        public short IsSystem { get; set; }

        public string EDISoilKindName { get; set; }

        public Aspect Aspect { get; set; }
    }
}
