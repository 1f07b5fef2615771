using System;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>The aspect a kind of comparison of an islet with its ALRARIX declaration is drawn with.</summary>
    public class ALRARIXComparison
    {
        public ALRARIXComparisonKind ALRARIXComparisonKind { get; set; }

        public Guid AspectId { get; set; }
    }
}
