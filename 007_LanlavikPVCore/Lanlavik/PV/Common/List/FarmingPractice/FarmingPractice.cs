/*
 * A farming practice entry that pairs an int Id with a Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.FarmingPractice
{
    public class FarmingPractice
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
