using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Shared.Enums;

/// <summary>
/// Convertit LoadingLevel en chaîne pour la sérialisation
/// Les valeurs standard de sérialisation respecteront le format JSON conventionnel : c'est à dire exclusivement des strings de valeurs autorisés
/// 
/// Si on le branche, il faut remonter aux objects qui ont les enum en tant que propriétés et positionner le [JsonConverter(typeof(LoadingLevelJsonConverter))] sur ces propriétés
/// Cela a pour effet d'étndre ce converteur à tous les endpoints ayant une requette/response JSON utilisant cet enum en tant que propriété
/// </summary>
public class LoadingLevelJsonConverter : JsonConverter<LoadingLevel>
{
    public override LoadingLevel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
            {
                var stringValue = reader.GetString();
                
                // TryParse on its own would also accept numeric text such as "2" and
                // comma-separated names. The name check limits input to a single declared name,
                // matched without regard to case.
                if (
                        Enum.TryParse<LoadingLevel>(stringValue, true, out var result) && // Parse la valeur string en enum (ignore casse)
                        Enum.GetNames(typeof(LoadingLevel)).Any(name => name.Equals(stringValue, StringComparison.OrdinalIgnoreCase))  // Valide que la string correspond exactement à une des valeurs enum
                    )
                {
                    return result;
                }
                throw new System.Text.Json.JsonException("Invalid value for LoadingLevel.");
            }
            // Raw numbers are refused even when they match a defined value, so clients must send
            // the name.
            case JsonTokenType.Number:
                // Backend strict - le niveau de charge ne peut plus être un nombre
                throw new System.Text.Json.JsonException("Numeric values are not allowed for LoadingLevel. Use string values instead.");
            // Null, objects and arrays are all refused. A LoadingLevel value therefore cannot be
            // null in JSON.
            default:
                throw new System.Text.Json.JsonException($"Unexpected token type {reader.TokenType} for LoadingLevel.");
        }
    }

    /// <summary>
    /// Writes the enum name. For a value with no name, ToString gives digits, which Read would then
    /// refuse.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, LoadingLevel value, JsonSerializerOptions options)
    {
        // Utilisation du format standard des enums dotnet
        writer.WriteStringValue(value.ToString());
    }
}
