/*
 * Maps an enum to and from the text in each member's DescriptionAttribute, used for types such as
 * StatePointType and RecordTableType.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    using Tallavel.Basics.EnumExtension;

    /// <summary>
    /// A system wide converter to transfer values from and to the above defined enum provided.
    /// </summary>
    public class DescribedEnumConverter<TEnumType> : JsonConverter<TEnumType>
        where TEnumType : struct, Enum
    {
        public override TEnumType Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // The lookup branch runs when the token is not a plain string, is escaped, or does not
            // equal the text GetDescription(true) gives over all members.
            if (reader.TokenType != JsonTokenType.String
                || reader.ValueIsEscaped
                || !reader.ValueTextEquals(Enum.GetValues(typeof(TEnumType)).Cast<Enum>().GetDescription(true)))
            {
                string readerValue = reader.GetString();
                // Returns the single member whose description equals the read text, so
                // "callDetails" yields RecordTableType.CallDetail; Single throws when no member or
                // more than one matches.
                return Enum.GetValues(typeof(TEnumType))
                    .Cast<Enum>()
                    .Single(value => value.GetAttribute<DescriptionAttribute>()?.Description == readerValue)
                    as TEnumType? ?? throw new ArgumentException(
                       $"The reader value \"{reader.GetString()}\" is invalid for the defined value type");
            }

            // Reached only when the token text equals that GetDescription(true) text.
            throw new JsonException($"The value is not a valid {typeof(TEnumType).Name}. Value: {reader.GetString()}");
        }

        /// <summary>
        /// Writes the member's description, so RecordTableType.ImageMemory becomes "grabPic"; a
        /// member without one produces a JSON null.
        /// </summary>
        public override void Write(
            Utf8JsonWriter writer,
            TEnumType value,
            JsonSerializerOptions options)
        => writer.WriteStringValue(value.GetAttribute<DescriptionAttribute>()?.Description);
    }
}
