using System.ComponentModel;
using System.Globalization;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Code converter for <see cref="DataConsumptionModes"/>
/// </summary>
public class DataConsumptionModeCodeConverter : TypeConverter
{
    /// <summary>
    /// Indicates whether the source type can be converted into a <see cref="DataConsumptionModes"/> enum value.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="sourceType"></param>
    /// <returns>
    /// true if the source type is a string, false otherwise.
    /// </returns>
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        // Only string sources are accepted, so binding from other types is refused before
        // ConvertFrom runs.
        return sourceType == typeof(string);
    }

    /// <summary>
    /// Converts a string value into a <see cref="DataConsumptionModes"/> enum value.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="culture"></param>
    /// <param name="value"></param>
    /// <returns>
    /// <see cref="DataConsumptionModes"/>
    /// </returns>
    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        // Unlike ToDataConsumptionModes, this match is case-sensitive: "owner" becomes Undefined
        // here, and any non-string value also gives Undefined.
        return value switch
        {
            "THIRD-PARTY" => DataConsumptionModes.ThirdParty,
            "OWNER" => DataConsumptionModes.Owner,
            _ => DataConsumptionModes.Undefined,
        };
    }
}
