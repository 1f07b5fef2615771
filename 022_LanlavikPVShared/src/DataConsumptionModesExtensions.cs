namespace Lanlavik.PV.Shared;

/// <summary>
/// Extensions for DataConsumptionMode
/// </summary>
public static class DataConsumptionModesExtensions
{
    /// <summary>
    /// Converts a string representation of DataConsumptionModes to the corresponding DataConsumptionModes enum value.
    /// </summary>
    /// <param name="dataConsumptionModes"></param>
    /// <returns></returns>
    public static DataConsumptionModes ToDataConsumptionModes(this string dataConsumptionModes)
    {
        // Matching is case-insensitive, so "owner" and "Third-Party" both map; null, empty or any
        // other text falls through to Undefined rather than throwing.
        if (string.Equals(dataConsumptionModes, "OWNER", StringComparison.OrdinalIgnoreCase))
        {
            return DataConsumptionModes.Owner;
        }
        else if (string.Equals(dataConsumptionModes, "THIRD-PARTY", StringComparison.OrdinalIgnoreCase))
        {
            return DataConsumptionModes.ThirdParty;
        }
        return DataConsumptionModes.Undefined;
    }

    /// <summary>
    /// Converts a DataConsumptionModes enum value to its corresponding string representation.
    /// </summary>
    /// <param name="dataConsumptionModes"></param>
    /// <returns></returns>
    public static string ToCustomString(this DataConsumptionModes dataConsumptionModes)
    {
        // Undefined and any unnamed numeric value both write "UNDEFINED", which
        // ToDataConsumptionModes reads back as Undefined, so the round trip holds for every value.
        return dataConsumptionModes switch
        {
            DataConsumptionModes.Owner => "OWNER",
            DataConsumptionModes.ThirdParty => "THIRD-PARTY",
            _ => "UNDEFINED"
        };
    }
}
