// Stand-in for the maker's service servers: JSON in the plain shapes the SDK's clients send and read.
using System.Collections.Generic;
using System.Text.Json;

namespace StandIn.Services
{
    /// <summary>
    /// JSON text to and from plain values: objects as Dictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, whole numbers as long, other numbers as double.
    /// </summary>
    public static class JsonText
    {
        /// <summary>
        /// Null for empty or invalid text.
        /// </summary>
        public static object Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    return Convert(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Write(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dict[property.Name] = Convert(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long l;
                    return element.TryGetInt64(out l) ? (object)l : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
