/*
 * A lookup entry for a rootstock keyed by a Guid, with a Name, short visibility and referential
 * flags, an optional NationalId and a map Aspect.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    public class LookupRootstock
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public short IsReferential { get; set; }

        public Guid? NationalId { get; set; }

        public Aspect Aspect { get; set; }
    }
}
