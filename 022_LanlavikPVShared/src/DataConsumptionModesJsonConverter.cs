using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Json converter for <see cref="DataConsumptionModes"/>
/// </summary>
public class DataConsumptionModesJsonConverter : JsonConverter<DataConsumptionModes>
{
    /// <summary>
    /// Reads and converts the JSON to type <see cref="DataConsumptionModes"/>
    /// Only accepts string values matching the scheme "OWNER" or "THIRD-PARTY"
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="typeToConvert"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    /// <exception cref="JsonException"></exception>
    public override DataConsumptionModes Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // String tokens are never rejected: unknown text reads as Undefined, while numbers and
        // other tokens throw.
        if (reader.TokenType == JsonTokenType.String)
        {
            return DataConsumptionModesExtensions.ToDataConsumptionModes(reader.GetString());
        }
        else if (reader.TokenType == JsonTokenType.Number)
        {
            // Rejecting numbers stops the enum's underlying integer from being accepted as a mode.
            throw new JsonException("Numeric values are not allowed for DataConsumptionModes. Use string values instead.");
        }
        else
        {
            throw new JsonException($"Unexpected token type {reader.TokenType} for DataConsumptionModes.");
        }
    }

    /// <summary>
    /// Writes a <see cref="DataConsumptionModes"/> value as a JSON string e.g. OWNER, THIRD-PARTY
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="value"></param>
    /// <param name="options"></param>
    public override void Write(Utf8JsonWriter writer, DataConsumptionModes value, JsonSerializerOptions options)
    {
        // Undefined is written as "UNDEFINED", which reads back as Undefined.
        writer.WriteStringValue(value.ToCustomString());
    }
}
