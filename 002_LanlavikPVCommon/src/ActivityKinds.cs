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
        [EnumValueDescription("AdministrationAgricultural", "AdministrationAgricultural")]
        AdministrationAgricultural = 4,
        [EnumValueDescription("AdvisorExtension", "AdvisorExtension")]
        AdvisorExtension = 8,
        [EnumValueDescription("Livestock", "Livestock")]
        Livestock = 16,
        [EnumValueDescription("Process", "Process")]
        Process = 32,
        [EnumValueDescription("RegionalManagement", "RegionalManagement")]
        RegionalManagement = 64
    }
}
