using System.Collections.Generic;
using Lanlavik.PV.Common.Mobility.Json;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The referential supplies found, with the seed and fertilizer details of the seeds and fertilizers.</summary>
    public class LoadReferentialSuppliesResult
    {
        public List<JsonSupply> Supplies { get; set; }

        public List<JsonSeed> Seeds { get; set; }

        public List<JsonFertilizer> Fertilizers { get; set; }
    }
}
