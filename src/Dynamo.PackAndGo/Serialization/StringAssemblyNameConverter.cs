/*
 * Json.NET converter that reads and writes AssemblyName values as their display-name strings.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenerativeDesign.Dynamo.PackAndGo.Serialization
{
    /// <summary>
    /// Custom Json converter to read AssemblyName from a node_libraries.json file
    /// </summary>
    public class StringAssemblyNameConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(AssemblyName).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader,
                                        Type objectType,
                                        object existingValue,
                                        JsonSerializer serializer)
        {
            // The whole token is consumed, so the reader stays aligned; a non-string entry such as
            // null or an object yields null instead of failing.
            var jtObject = JToken.ReadFrom(reader);
            if (jtObject.Type != JTokenType.String)
            {
                return null;
            }
            return new AssemblyName(jtObject.ToString());
        }

        public override void WriteJson(JsonWriter writer,
                                       object value,
                                       JsonSerializer serializer)
        {
            // Writes AssemblyName.ToString, the full display name, so the output can be read back
            // by ReadJson.
            writer.WriteValue(value.ToString());
        }
    }
}
