/*
 * Converts objects to JSON text and back to a requested type.
 */
namespace FendaDex
{
    public interface ITPObjectSerializer
    {
        string SerializeToJson(object obj);

        T DeserializeFromJson<T>(string json);
    }
}
