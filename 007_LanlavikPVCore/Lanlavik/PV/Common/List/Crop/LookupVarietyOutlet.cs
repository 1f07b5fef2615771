/*
 * A lookup entry that pairs an int Id with a Name for variety outlets.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyOutlet
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
