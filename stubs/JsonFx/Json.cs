// Stand-in for JsonFx.Json's JsonReader and JsonWriter (the v1 static calls and the v2 writer with settings), handed on to Newtonsoft.Json.
using System;
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        static readonly JsonSerializerSettings settings = FxContractResolver.Settings(new PocoResolverStrategy());

        public static T Deserialize<T>(string value)
        {
            var result = Deserialize(value, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object Deserialize(string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject(value, type, settings);
            }
            catch (JsonReaderException ex)
            {
                // Index is set to the column within the line (or 0 for other JSON errors), where
                // JsonFx's DeserializationException gives the character position in the whole
                // input.
                throw new DeserializationException(ex.Message, ex.LinePosition, ex);
            }
            catch (JsonException ex)
            {
                throw new DeserializationException(ex.Message, 0, ex);
            }
        }
    }

    public class JsonWriter
    {
        static readonly JsonSerializerSettings defaultSettings = FxContractResolver.Settings(new PocoResolverStrategy());

        readonly JsonSerializerSettings settings;

        public JsonWriter(DataWriterSettings settings)
        {
            this.settings = FxContractResolver.Settings((settings ?? new DataWriterSettings()).Strategy);
        }

        public static string Serialize(object value)
        {
            return Write(value, defaultSettings);
        }

        public string Write(object value)
        {
            return Write(value, settings);
        }

        static string Write(object value, JsonSerializerSettings settings)
        {
            try
            {
                return JsonConvert.SerializeObject(value, Formatting.None, settings);
            }
            catch (JsonException ex)
            {
                throw new SerializationException(ex.Message, ex);
            }
        }
    }
}
