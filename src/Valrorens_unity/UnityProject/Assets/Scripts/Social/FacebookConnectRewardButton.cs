using Valroren.Analytics;
using Valroren.ScreenFlow;
using Valroren.Localization;
using Valroren.Social;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Social
{
    [RequireComponent(typeof(Button))]
    public class FacebookConnectRewardButton : MonoBehaviour
    {
        void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(delegate
            {
                CityBuilding.ScreenFlow.MapScreenFlowController.Instance.ShowFacebookConnectReward();
            });
        }

    }
}
