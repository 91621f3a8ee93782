/*
 * Converts JSON text into plain .NET objects by walking the JsonDocument tree recursively, with
 * one case per value kind.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Tornelia.Questland.Battle.SkillJsonParser
{
    /// <summary>
    /// Reads fighter and skill JSON into the shape that Fighter.parseFighter, ActiveSkill.parse and
    /// PassiveSkill.parse take: objects as Dictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, strings as strings and numbers as their text.
    /// </summary>
    public static class JsonParser
    {
        public static object parse(string json)
        {
            // The document is disposed when parse returns, so read copies every value out into new
            // strings, lists and dictionaries; invalid JSON throws JsonException here.
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return read(doc.RootElement);
            }
        }

        private static object read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated key keeps its last value, because each property overwrites
                        // the entry.
                        obj[property.Name] = read(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(read(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // The raw text keeps the number as written: 12 stays "12" and 1.5 stays "1.5",
                    // and each caller chooses how to parse it.
                    return element.GetRawText();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null lands here and becomes a null entry.
                default:
                    return null;
            }
        }
    }
}
