/*
 * Base for post-bonus popup icons. Its enter, idle and exit transitions do nothing unless a
 * subclass overrides them. PostBonusPopup instantiates one from a skin and starts its idle loop.
 */
using UnityEngine;

namespace Match3
{
    public class PostBonusIconBase : MonoBehaviour
    {
        public virtual void TransitionToEnter(int track = 0, bool forceStart = false, bool loop = false, float delay = 0)
        {

        }

        public virtual void TransitionToIdle(int track = 0, bool forceStart = false, bool loop = false, float delay = 0)
        {

        }

        public virtual void TransitionToExit(int track = 0, bool forceStart = false, bool loop = false, float delay = 0)
        {

        }
    }
}
