using System.Collections.Generic;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The result part of a SIEX answer: its details (the token answer carries the bearer token in the first one's description).</summary>
    public class Resultado
    {
        public List<SiexTrackingDataDetail> Details { get; set; }
    }
}
