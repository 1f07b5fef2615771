using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of trellising of planted grapes.</summary>
    public class LookupTrellisingKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
