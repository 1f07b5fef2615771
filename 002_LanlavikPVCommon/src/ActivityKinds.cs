using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Activities a licence grants; the data value is the licence activity's code.</summary>
    [Flags]
    public enum ActivityKinds
    {
        [EnumValueDescription("None", "0")]
        None = 0,
        [EnumValueDescription("Agro", "1")]
        Agro = 1,
        [EnumValueDescription("Viti", "2")]
        Viti = 2,
        [EnumValueDescription("Arbo", "4")]
        Arbo = 4,
        [EnumValueDescription("Market", "8")]
        Market = 8,
        [EnumValueDescription("Breed", "16")]
        Breed = 16,
        [EnumValueDescription("LargeCrops", "32")]
        LargeCrops = 32
    }
}
