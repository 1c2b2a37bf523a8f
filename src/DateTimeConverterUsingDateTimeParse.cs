/*
 * JSON converter that reads DateTime values with DateTime.Parse and writes them with ToString(),
 * both under the current culture. A JSON null becomes an empty string, which DateTime.Parse
 * rejects with an exception.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AttendMobile
{
    public class DateTimeConverterUsingDateTimeParse : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTime.Parse(reader.GetString() ?? string.Empty);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
