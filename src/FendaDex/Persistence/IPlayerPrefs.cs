/*
 * Typed key-value preference storage with a default for missing keys.
 */
namespace FendaDex.Persistence
{
    public interface IPlayerPrefs
    {
        T Get<T>(string key, T defaultValue);

        void Set<T>(string key, T value);
    }
}
