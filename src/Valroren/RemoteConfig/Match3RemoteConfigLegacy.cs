/*
 * Loads the Match3 settings from the older remote key and returns them typed as the legacy
 * subclass.
 */
namespace Valroren.RemoteConfig
{
    public class Match3RemoteConfigLegacy : Match3RemoteConfig
    {
        public static new Match3RemoteConfigLegacy GetConfig()
        {
            return GenericRemoteConfig<Match3RemoteConfig>.GetConfig<Match3RemoteConfigLegacy>("Match3RemoteConfig");
        }
    }
}
