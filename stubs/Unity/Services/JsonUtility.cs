// Stand-in for the Unity engine: JsonUtility on System.Text.Json (public fields, names as written).
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }

        /// <summary>Fields missing from the text keep their defaults; unknown names are skipped.</summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        // Like Unity, only fields take part; properties are left out.
        private static void FieldsOnly(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            for (int i = typeInfo.Properties.Count - 1; i >= 0; i--)
            {
                if (!(typeInfo.Properties[i].AttributeProvider is FieldInfo))
                {
                    typeInfo.Properties.RemoveAt(i);
                }
            }
        }
    }
}
