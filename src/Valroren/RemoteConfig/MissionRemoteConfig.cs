/*
 * Holds remote mission values as arrays of integers keyed by string.
 */
using System.Collections.Generic;
using System;
namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class MissionRemoteConfig : GenericRemoteConfig<MissionRemoteConfig>
    {
        public Dictionary<string, int[]> missionValues;
    }
}
