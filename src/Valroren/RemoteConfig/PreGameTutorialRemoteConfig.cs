/*
 * Holds the pre-game tutorial switch as raw text, which PreGameTutorialScreenFlow parses with
 * bool.TryParse.
 */
using System;

namespace Valroren.RemoteConfig
{
    public class PreGameTutorialRemoteConfig : GenericRemoteConfig<PreGameTutorialRemoteConfig>
    {
        public String EnableTutorial;
    }
}
