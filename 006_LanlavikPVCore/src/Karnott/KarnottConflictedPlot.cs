/*
 * Pairs the list positions of two plots whose surfaces and dates overlap.
 */
using System;

namespace Lanlavik.PV.Core.Karnott
{
    public class KarnottConflictedPlot
    {
        public Int32 FirstKey { get; set; }
        public Int32 SecondKey { get; set; }
    }
}
