// Stand-in for Prime31's Json helper: decode<T> fills the public fields of T (System.Text.Json).
using System.Text.Json;

namespace Prime31
{
    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T decode<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }
}
