/*
 * Holds one remote integer, the amount of SC a player starts with.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class PlayerRemoteConfig : GenericRemoteConfig<PlayerRemoteConfig>
    {
        // Player initial SC
        public int initialSC;
    }
}
