using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solo.Butler.Converters;

/// <summary>
/// Reads a Guid in any format Guid.Parse accepts and writes it in the default "D" format.
/// </summary>
internal sealed class GuidConverter : JsonConverter<Guid>
{
    public override Guid Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => Guid.Parse(reader.GetString()!);

    public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
        => writer.WriteStringValue(value);
}
