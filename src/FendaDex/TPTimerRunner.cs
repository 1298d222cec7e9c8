/*
 * Hidden component that passes each frame's scaled and unscaled times to TPTimer and clears its
 * timers when it is destroyed.
 */
using UnityEngine;

namespace FendaDex
{
    internal class TPTimerRunner : MonoBehaviour
    {
        private void Update()
        {
            TPTimer.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            TPTimer.Clear(this);
        }
    }
}
