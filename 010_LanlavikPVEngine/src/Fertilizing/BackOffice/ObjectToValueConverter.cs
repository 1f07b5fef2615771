using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Engine.Fertilizing.BackOffice
{
    /// <summary>
    /// Convertisseur de <c>Dictionary&lt;string, object&gt;</c> vers des valeurs ayant leur type d'origine correct (string, int, bool, etc.)
    /// </summary>
    public class ObjectToValueConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Every JSON number is read as decimal, so an int written out comes back as decimal,
            // for instance 3 becomes 3m.
            return reader.TokenType switch
            {
                JsonTokenType.Number => reader.GetDecimal(),
                JsonTokenType.String => reader.GetString(),
                JsonTokenType.True or JsonTokenType.False => reader.GetBoolean(),
                JsonTokenType.Null => null,
                //On est pas sur des types "simples", on laisse la valeur telle quelle (pas de conversion)
                _ => JsonDocument.ParseValue(ref reader).RootElement.Clone()
            };
        }

        /// <summary>
        /// Serialising with the runtime type, rather than as object, makes the converter write the
        /// real content of each value.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            //Utilise le runtime type pour la sérialisation pour preserve le types de valeurs
            JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
        }
    }
}
