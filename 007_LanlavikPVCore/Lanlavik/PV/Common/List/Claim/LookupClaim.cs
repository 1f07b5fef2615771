/*
 * A lookup entry for a claim: a Guid Id and a Name, a short IsVisible flag, and an Aspect from the
 * map representation namespace.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    public class LookupClaim
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public Aspect Aspect { get; set; }
    }
}
