using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of cut (pruning) of planted grapes.</summary>
    public class LookupCutKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
