/*
 * Reads remote configuration values by key, as strings or typed objects.
 */
namespace FendaDex
{
    public interface IRemoteConfig
    {
        string GetValue(string key);

        T GetValue<T>(string key) where T : new();
    }
}
