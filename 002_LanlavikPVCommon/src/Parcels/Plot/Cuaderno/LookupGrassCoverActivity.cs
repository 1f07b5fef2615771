using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>An activity on a grass cover (Cuaderno).</summary>
    public class LookupGrassCoverActivity
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
