/*
 * Holds a single remote setting, kept as raw text rather than parsed.
 */
namespace Valroren.RemoteConfig
{
    public class NarrativesRemoteConfig : GenericRemoteConfig<NarrativesRemoteConfig>
    {
        public string SkipIntro;
    }
}
