// Stand-in for JsonFx.Json's JsonReader and JsonWriter, handing on to System.Text.Json. (src/ only imports the namespace.)
namespace JsonFx.Json
{
    public class JsonReader
    {
        public T Read<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json, JsonWriter.Options);
        }
    }

    public class JsonWriter
    {
        internal static readonly System.Text.Json.JsonSerializerOptions Options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public string Write(object value)
        {
            return System.Text.Json.JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), Options);
        }
    }
}
