/*
 * A lookup entry that pairs an int Id with a Name for livestock kinds.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupLivestockKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
