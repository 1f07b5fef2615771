using Lanlavik.Data;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Kind of fertilizing advice tool (OAD) a validation is made for. A tool's data value is the id of its
    /// PV.OADFertilizing row (a plot's OADDescription.OADFertilizingId); the first commit holds no such rows, so the ids
    /// here are local ones, numbered after the member.
    /// </summary>
    public enum OADValidateFertilizingKind
    {
        Empty = 0,
        [EnumValueDescription("Farmstar", "00000000-0000-0000-0000-000000000001")]
        Farmstar = 1,
        [EnumValueDescription("Abelio", "00000000-0000-0000-0000-000000000002")]
        Abelio = 2,
        [EnumValueDescription("SettingMachine", "00000000-0000-0000-0000-000000000003")]
        SettingMachine = 3,
        FarmStar = Farmstar,
        Liquid = 4,
        OrgaSoil = 5,
        // The names the advice list gives the validated tools.
        FS = Farmstar,
        Abellio = Abelio,
        [EnumValueDescription("Airinov", "00000000-0000-0000-0000-000000000006")]
        Airinov = 6,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        CommandFarmstar = 7,
        FarmfirstWithDRA = 8,
        FertiPlot = 9,
        From_OAD = 10,
        Irrigation = 11,
        OADValidateFertilizingKindFertiHiver = 12,
        V3 = 13,
        ValidateWithOAD = 14,
        WithDRA = 15,
        WithDRAGeneralisation = 16,
        WithoutDRA = 17
    }
}
