using Lanlavik.Data;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Codes of the units the code looks up by code (PV.Unit.Code): the hectare (under its several names), the kilogram,
    /// the plant, the seed dose and dose number, the agiflow unit. The codes are not in the first commit: they are chosen
    /// here.
    /// </summary>
    public enum UnitCodes
    {
        [EnumValueDescription("UnitCodes.Hectare", "HA")]
        Hectare,
        HA = Hectare,
        Ha = Hectare,
        FertiPlotSurfaceHa = Hectare,

        /// <summary>The hectare of the field crops' fertilizing description.</summary>
        [EnumValueDescription("UnitCodes.HectareGreatCedex", "HA_GC")]
        HectareGreatCedex,

        [EnumValueDescription("UnitCodes.KG", "KG")]
        KG,

        [EnumValueDescription("UnitCodes.Plant", "PLANT")]
        Plant,

        [EnumValueDescription("UnitCodes.DoseNumber", "DOSE_NUMBER")]
        DoseNumber,

        [EnumValueDescription("UnitCodes.SeedDose", "SEED_DOSE")]
        SeedDose,

        [EnumValueDescription("UnitCodes.Unitagiflow", "UNITAGIFLOW")]
        Unitagiflow
    }
}
