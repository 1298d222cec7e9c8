/*
 * Forwards Unity's application pause and resume notifications to the IronSource SDK.
 */
using UnityEngine;

namespace FendaDex.Ads {
    public class IronSourceMonobehaviour : MonoBehaviour {
	    private void OnApplicationPause (bool isPaused) {
            IronSource.Agent.onApplicationPause (isPaused);
	    }
    }
}
