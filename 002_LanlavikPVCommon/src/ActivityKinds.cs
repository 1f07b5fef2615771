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
        Viti = 2
    }
}
