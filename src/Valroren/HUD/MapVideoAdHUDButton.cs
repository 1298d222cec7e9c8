/*
 * Keeps a button's interactable state in step with rewarded-video availability by polling every
 * checkInterval seconds, and on click shows the video only if it is still available.
 */
using CityBuilding;
using UnityEngine;
using UnityEngine.UI;
using Valroren.CityBuilding.ScreenFlow;

namespace Valroren.HUD
{
    [RequireComponent(typeof(Button))]
    public class MapVideoAdHUDButton : MonoBehaviour
    {
        public float checkInterval = 1f;

        private Button _button;
        private float _nextCheck;

        private void Start()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(() =>
            {
                if (MapAdsManager.instance.CanShowVideoAd())
                {
                    MapScreenFlowController.Instance.ShowRewardedVideo();
                }
            });
        }

        private void Update()
        {
            // Unscaled time keeps polling while timeScale is 0; _nextCheck starts at 0, so the
            // first Update checks at once.
            if (Time.unscaledTime < _nextCheck)
            {
                return;
            }

            _nextCheck = Time.unscaledTime + checkInterval;
            _button.interactable = MapAdsManager.instance.CanShowVideoAd();
        }
    }
}
