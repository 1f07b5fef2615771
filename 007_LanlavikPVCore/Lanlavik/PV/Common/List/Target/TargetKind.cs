/*
 * A target kind entry that pairs an int Id with a Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class TargetKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
