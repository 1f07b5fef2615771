using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>What the update of islets from ALRARIX islets did: the islets updated and created.</summary>
    public class IsletFromALRARIXIsletResult
    {
        public int IsletCreatedCount { get; set; }

        public int IsletUpdatedCount { get; set; }
    }
}
