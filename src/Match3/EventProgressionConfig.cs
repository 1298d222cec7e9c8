/*
 * Progression config whose stages are read directly by index and which supplies no remote
 * progression config.
 */
using Valroren.RemoteConfig;
using UnityEngine;

namespace Match3
{
    [CreateAssetMenu]
    public class EventProgressionConfig : ProgressionConfig
    {
        public StageConfig GetStageAtIndex(int index)
        {
            return stages[index];
        }

        protected override ProgressionRemoteConfig _progressionRemoteConfig
        {
            get
            {
                return null;
            }
        }
    }
}
