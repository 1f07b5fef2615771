/*
 * Crop lookup entry whose three flags are shorts rather than bools, and whose id and aspect id are
 * nullable Guids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class LookupAllCrop
    {
        public short IsReferential { get; set; }

        public Guid? Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public short IsAllCrop { get; set; }

        public Guid? AspectId { get; set; }
    }
}
