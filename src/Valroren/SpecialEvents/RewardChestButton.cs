/*
 * Listens for taps on the reward chest through the required TapGesture. While the current event is
 * active, a tap shows the rewards info popup; once the event has ended, the tap returns the player
 * to the map. The handler is attached on Awake and detached on destroy.
 */
namespace Valroren.SpecialEvents
{
    using System;
    using UnityEngine;
    using FendaDex;
    using TouchScript.Gestures;

    /// <summary>
    /// Used to handle interaction with the Parallel Progression event's reward chest.
    /// It shows a popup with the reward from the event.
    /// </summary>
    [RequireComponent(typeof(TapGesture))]
    public class RewardChestButton : MonoBehaviour
    {
        #region Private variables

        private TapGesture _tapGesture;

        #endregion

        public void OnTappped(object sender, EventArgs e)
        {
            bool isEventActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(ParallelProgressionPersistence.GetCurrentEventId());

            if (!isEventActive)
            {
                ParallelProgressionScreenFlow.instance.ReturnToMap();
            }
            else
            {
                // ShowRewardInfo shows nothing when another screen is active, so repeated taps do
                // not stack popups.
                ParallelProgressionScreenFlow.instance.ShowRewardInfo();
            }
        }

        #region Init Methods

        private void Init()
        {
            _tapGesture = GetComponent<TapGesture>();
            FenleLix.Assert(_tapGesture != null, "RewardChestButton: tap gesture is null! How is this even possible?");
            _tapGesture.Tapped += OnTappped;
        }

        #endregion

        #region MonoBehaviour methods

        void Awake()
        {
            Init();
        }

        private void OnDestroy()
        {
            _tapGesture.Tapped -= OnTappped;
        }

        #endregion
    }
}
