using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Activities a licence grants; the data value is the licence activity's code.</summary>
    /// <remarks>Callers read a code as flags (001 masks it with &amp;, 002 tests HasFlag on a code that may combine kinds),
    /// so every member is its own bit and its data value is that number as text, as Agro's "1" was first.</remarks>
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
        LargeCrops = 32,
        [EnumValueDescription("AdministrationAgricultural", "64")]
        AdministrationAgricultural = 64,
        [EnumValueDescription("AdvisorExtension", "128")]
        AdvisorExtension = 128,
        [EnumValueDescription("Livestock", "256")]
        Livestock = 256,
        [EnumValueDescription("Process", "512")]
        Process = 512,
        [EnumValueDescription("RegionalManagement", "1024")]
        RegionalManagement = 1024,
        [EnumValueDescription("Wine", "2048")]
        Wine = 2048,
        [EnumValueDescription("Launch", "4096")]
        Launch = 4096,
        [EnumValueDescription("FarmCount", "8192")]
        FarmCount = 8192,
        [EnumValueDescription("ActionOrder", "16384")]
        ActionOrder = 16384,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Fertilizing = 32768,
        CerealsSector = 65536,
        LivestockAndCrop = 131072,
        OiliferousSector = 262144,
        DepartmentHealth = 524288,
        PigSector = 1048576,
        // Licence activities the economic technical itinerary print tells apart: a licence holding only these prints its costs without decimals.
        [EnumValueDescription("GCVIC", "2097152")]
        GCVIC = 2097152,
        [EnumValueDescription("GCVPLUSIC", "4194304")]
        GCVPLUSIC = 4194304,
        // Organic farming, whose units the map labels offer when the licence holds it (the next free bit).
        Bio = 8388608
    }
}
