using JsonFx.Json;
using JsonFx.Serialization;
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class JsonUtils
    {
        /// <summary>
        /// Deserialize a JSON string into an object.
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T DeserializeObject<T>(string jsonStr) where T : class
        {
            T result = null;
            try {
                result = JsonReader.Deserialize<T>(jsonStr);
            }
            catch (DeserializationException ex) {
                FenleLix.LogError(ex.Message);
            }
            return result;
        }
    }
}
