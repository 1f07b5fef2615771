namespace Lanlavik.PV.ParcelActivity.Fields.Enums;

/// <summary>
/// Field kind codes of the field filters. The single kinds are the plot kinds of PV.Plot (main 1, secondary 2,
/// previous undersown 4, CIP 8, as in <see cref="PVPlotKinds"/> where CIP takes the next-undersown value);
/// a combined code is the sum of the kinds it covers.
/// </summary>
public static class PvPlotKindEnum
{
    public const int MAIN = 1;
    public const int SECONDARY = 2;
    public const int MAIN_OR_SECONDARY = MAIN + SECONDARY;
    public const int PREVIOUS_UNDERSOWN = 4;
    public const int MAIN_OR_PREVIOUS_UNDERSOWN = MAIN + PREVIOUS_UNDERSOWN;
    public const int SECONDARY_OR_PREVIOUS_UNDERSOWN = SECONDARY + PREVIOUS_UNDERSOWN;
    public const int MAIN_OR_SECONDARY_OR_PREVIOUS_UNDERSOWN = MAIN + SECONDARY + PREVIOUS_UNDERSOWN;
    public const int CIP = 8;
    public const int MAIN_OR_CIP = MAIN + CIP;
    public const int SECONDARY_OR_CIP = SECONDARY + CIP;
    public const int MAIN_OR_SECONDARY_OR_CIP = MAIN + SECONDARY + CIP;
    public const int CIP_OR_PREVIOUS_UNDERSOWN = CIP + PREVIOUS_UNDERSOWN;
    public const int MAIN_OR_CIP_OR_PREVIOUS_UNDERSOWN = MAIN + CIP + PREVIOUS_UNDERSOWN;
    public const int SECONDARY_OR_CIP_OR_PREVIOUS_UNDERSOWN = SECONDARY + CIP + PREVIOUS_UNDERSOWN;
    public const int ALL_KIND = MAIN + SECONDARY + PREVIOUS_UNDERSOWN + CIP;
}
