/*
 * Remote key-value configuration: key presence, string lookup and a developer-mode switch.
 */
namespace FendaDex.ConfigsAndSetup
{
    public interface IRemoteConfigSystem
    {
        bool HasKeyValue(string key);

        string GetStringValue(string key);

        void SetDeveloperMode();
    }
}
