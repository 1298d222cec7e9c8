/*
 * Button that opens the connect-reward flow. Start hides it when no rewarded connection is
 * available, and a successful login hides it as well. The login listener added in Start is removed
 * in OnDestroy.
 */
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
            gameObject.SetActive(FacebookManager.instance.IsRewardedConnectionAvailable());
            FacebookManager.instance.AddLogInListener(OnLogInFinished);

            Button button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(delegate
            {
                CityBuilding.ScreenFlow.MapScreenFlowController.Instance.ShowFacebookConnectReward();
            });
        }

        void OnLogInFinished(FacebookLogInOutResult result)
        {
            if (result.success)
            {
                gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            FacebookManager.instance.RemoveLogInListener(OnLogInFinished);
        }
    }
}
