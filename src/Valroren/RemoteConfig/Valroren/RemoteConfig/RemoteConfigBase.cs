/*
 * Declares an abstract config type whose static accessor loads the settings stored under the
 * RemoteConfigBase key.
 */
namespace Valroren.RemoteConfig.Valroren.RemoteConfig
{
    public abstract class RemoteConfigBase : GenericRemoteConfig<RemoteConfigBase>
    {
        public static new RemoteConfigBase GetConfig()
        {
            return GenericRemoteConfig<RemoteConfigBase>.GetConfig("RemoteConfigBase");
        }
    }
}
